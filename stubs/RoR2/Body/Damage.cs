// Stand-in for RoR2's damage data (the game): DamageType, DamageTypeCombo, DamageSource, DamageInfo, DamageReport.
using System;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// The game's DamageType has many more flags; only these few exist here, so code that names any
    /// other flag will not compile against this stub.
    /// </summary>
    [Flags]
    public enum DamageType : uint { Generic = 0, NonLethal = 1, DoT = 256, FallDamage = 2048, AOE = 4096 }

    [Flags]
    public enum DamageSource : byte { NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8, Equipment = 16, DOT = 32, Hazard = 64 }

    public enum DamageColorIndex : byte { Default }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;

        public static implicit operator DamageTypeCombo(DamageType type) => new DamageTypeCombo { damageType = type };
        public static DamageTypeCombo operator |(DamageTypeCombo c, DamageType t) { c.damageType |= t; return c; }
    }

    /// <summary>
    /// Empty here, whereas the game's mask records which proc effects are already in the chain.
    /// </summary>
    public struct ProcChainMask { }

    public class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject inflictor, attacker;
        public Vector3 position, force;
        public bool rejected;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public HurtBox inflictedHurtbox;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody, attackerBody;
        public CharacterMaster victimMaster, attackerMaster;
        public TeamIndex victimTeamIndex = TeamIndex.None, attackerTeamIndex = TeamIndex.None;
        public float damageDealt;
        public float combinedHealthBeforeDamage;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            victimBody = victim ? victim.body : null;
            victimMaster = victimBody ? victimBody.master : null;
            victimTeamIndex = victimBody && victimBody.teamComponent ? victimBody.teamComponent.teamIndex : TeamIndex.None;
            attackerBody = damageInfo?.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            attackerMaster = attackerBody ? attackerBody.master : null;
            attackerTeamIndex = attackerBody && attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.None;
        }
    }

    public interface IOnIncomingDamageServerReceiver { void OnIncomingDamageServer(DamageInfo damageInfo); }
}
