// Stand-in for RoR2's BlastAttack and OverlapAttack (the game): a blast hits every living body in its sphere once.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }

        public struct HitPoint
        {
            public HurtBox hurtBox;
            public Vector3 hitPosition;
            public float distanceSqr;
        }

        public struct Result
        {
            public int hitCount;
            public HitPoint[] hitPoints;
        }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        public AttackerFiltering attackerFiltering;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float baseDamage, baseForce, procCoefficient = 1f;
        public Vector3 bonusForce;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;

        // Server side: damage to each living body of another team (and not the attacker when it filters itself out).
        public Result Fire()
        {
            var hits = new List<HitPoint>();
            // Bodies are taken from the live body list and measured from their core, less their
            // radius. The game instead gathers hurt boxes with a physics sphere overlap, so
            // colliders and layers play no part here.
            foreach (var body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList))
            {
                var health = body ? body.healthComponent : null;
                if (!health || !health.alive) continue;
                bool self = attacker && body.gameObject == attacker;
                if (self && attackerFiltering == AttackerFiltering.NeverHitSelf) continue;
                var team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
                if (!self && teamIndex != TeamIndex.None && team == teamIndex) continue;
                var to = body.corePosition - position;
                float distance = Mathf.Max(0f, to.magnitude - body.radius);
                if (distance > radius) continue;

                float share = 1f;
                if (falloffModel == FalloffModel.Linear) share = 1f - Mathf.Clamp01(distance / Mathf.Max(radius, 0.0001f));
                else if (falloffModel == FalloffModel.SweetSpot) share = distance / Mathf.Max(radius, 0.0001f) > 0.25f ? 0.25f : 1f;
                var away = to.sqrMagnitude > 0f ? to.normalized : Vector3.up;

                var info = new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * share, crit = crit,
                    position = body.corePosition, force = away * baseForce * share + bonusForce,
                    procCoefficient = procCoefficient, damageType = damageType | DamageType.AOE,
                    damageColorIndex = damageColorIndex, procChainMask = procChainMask,
                    inflictedHurtbox = body.mainHurtBox,
                };
                R2API.DamageAPI.CopyModdedDamageTypes(this, info);
                health.TakeDamage(info);
                if (!info.rejected)
                {
                    GlobalEventManager.instance.OnHitEnemy(info, body.gameObject);
                    GlobalEventManager.instance.OnHitAll(info, body.gameObject);
                }
                hits.Add(new HitPoint { hurtBox = body.mainHurtBox, hitPosition = body.corePosition, distanceSqr = distance * distance });
            }
            return new Result { hitCount = hits.Count, hitPoints = hits.ToArray() };
        }
    }

    /// <summary>
    /// Empty in this stub. The game's OverlapAttack holds hit box data and has a Fire method;
    /// neither is here.
    /// </summary>
    public class OverlapAttack { }
}

namespace RoR2.Orbs
{
    // Items that fly from a point into an inventory; the flight is not shown, the items arrive at once.
    public static class ItemTransferOrb
    {
        public static void DispatchItemTransferOrb(Vector3 origin, Inventory inventory, ItemIndex itemIndex, int itemStack)
        {
            var item = ItemCatalog.GetItemDef(itemIndex);
            if (!inventory || !item || itemStack <= 0) return;
            inventory.GiveItemPermanent(item, itemStack);
        }
    }
}
