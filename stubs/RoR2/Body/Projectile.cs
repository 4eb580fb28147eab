// Stand-in for RoR2.Projectile (the game): src only opens the namespace; a projectile records who fired it.
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
    }
}
