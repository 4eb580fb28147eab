// Stand-in for RoR2's GravitatePickup (the game): a pickup drawn to a nearby player body.
using System.Linq;
using UnityEngine;

namespace RoR2
{
    // Makes a pickup fly to the nearest player body in reach.
    public class GravitatePickup : MonoBehaviour
    {
        public float acceleration = 5f, maxSpeed = 40f, reach = 6f;
        public TeamIndex teamIndex = TeamIndex.Player;
        Transform target;
        float speed;

        void FixedUpdate()
        {
            if (!target)
                target = CharacterBody.readOnlyInstancesList.Where(b => b && b.teamComponent && b.teamComponent.teamIndex == teamIndex
                    && (b.transform.position - transform.position).sqrMagnitude <= reach * reach).Select(b => b.transform).FirstOrDefault();
            if (!target) return;
            speed = Mathf.Min(maxSpeed, speed + acceleration * Time.fixedDeltaTime);
            transform.position = Vector3.MoveTowards(transform.position, target.position, speed * Time.fixedDeltaTime);
        }
    }
}
