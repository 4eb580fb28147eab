// Stand-in for R2API.DamageAPI (R2API's modded damage types): reserved types really tag attacks and damage infos.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2;

namespace R2API
{
    /// <summary>
    /// Tags damage infos, blast attacks and overlap attacks with reserved modded damage types; each
    /// holder's set lives in a weak table that does not keep the holder alive, and
    /// CopyModdedDamageTypes merges an attack's set into a damage info's.
    /// </summary>
    public static class DamageAPI
    {
        public enum ModdedDamageType { }

        static int reserved;
        static readonly ConditionalWeakTable<object, HashSet<ModdedDamageType>> tags = new ConditionalWeakTable<object, HashSet<ModdedDamageType>>();

        public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)reserved++;

        static void Add(object holder, ModdedDamageType type) { if (holder != null) tags.GetOrCreateValue(holder).Add(type); }
        static bool Has(object holder, ModdedDamageType type) => holder != null && tags.TryGetValue(holder, out var set) && set.Contains(type);
        static bool Remove(object holder, ModdedDamageType type) => holder != null && tags.TryGetValue(holder, out var set) && set.Remove(type);

        // The tags of an attack pass on to each DamageInfo it deals (called by the attack when it builds one).
        public static void CopyModdedDamageTypes(object from, object to)
        {
            if (from == null || to == null || !tags.TryGetValue(from, out var set)) return;
            tags.GetOrCreateValue(to).UnionWith(set);
        }

        public static void AddModdedDamageType(this DamageInfo damageInfo, ModdedDamageType moddedDamageType) => Add(damageInfo, moddedDamageType);
        public static void AddModdedDamageType(this BlastAttack blastAttack, ModdedDamageType moddedDamageType) => Add(blastAttack, moddedDamageType);
        public static void AddModdedDamageType(this OverlapAttack overlapAttack, ModdedDamageType moddedDamageType) => Add(overlapAttack, moddedDamageType);

        public static bool HasModdedDamageType(this DamageInfo damageInfo, ModdedDamageType moddedDamageType) => Has(damageInfo, moddedDamageType);
    }
}
