// Stand-in for RoR2.Projectile (the game): src only opens the namespace, which needs one type to exist in the assembly.
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour { }
}
