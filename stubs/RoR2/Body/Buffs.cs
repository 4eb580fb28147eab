// Stand-in for RoR2's BuffDef, BuffCatalog and the game's own content holders (RoR2Content, DLC1Content, JunkContent).
// Helper "world" fills the catalog with BuffCatalog.SetBuffDefs(BuffDef[]): the game's own buffs (the holders below)
// keep the first indexes and the given ones follow. The game's own ItemDefs are in RoR2Content.Items.all for the item catalog.
using System.Collections.Generic;
using UnityEngine;
using StandIn;

namespace RoR2
{
    public enum BuffIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public bool canStack, isDebuff, isHidden, isElite;
        public Color buffColor = Color.white;
        public Sprite iconSprite;
    }

    public static class BuffCatalog
    {
        static BuffDef[] added = new BuffDef[0];
        static BuffDef[] defs = new BuffDef[0];

        public static void SetBuffDefs(BuffDef[] buffs)
        {
            foreach (var d in added) if (d) d.buffIndex = BuffIndex.None;
            added = buffs ?? new BuffDef[0];
            Rebuild();
        }

        internal static void Rebuild()
        {
            var all = new List<BuffDef>(GameBuffs.All);
            foreach (var d in added) if (d && !all.Contains(d)) all.Add(d);
            defs = all.ToArray();
            for (int i = 0; i < defs.Length; i++) defs[i].buffIndex = (BuffIndex)i;
        }

        static BuffDef[] Defs { get { GameBuffs.Ensure(); return defs; } }

        public static BuffDef GetBuffDef(BuffIndex index) => index >= 0 && (int)index < Defs.Length ? defs[(int)index] : null;

    }

    // The game's own buffs, made on first use and remade if an Engine reset destroyed them.
    static class GameBuffs
    {
        static BuffDef[] made;
        static readonly (string name, bool stack, bool debuff, bool hidden)[] specs =
        {
            ("HiddenInvincibility", false, false, true), ("Immune", false, false, false), ("OnFire", true, true, false),
            ("Entangle", false, true, false), ("StrongerBurn", true, true, false), ("IgnoreFallDamage", false, false, true),
        };

        internal static void Ensure() { _ = All; }

        internal static BuffDef[] All
        {
            get
            {
                if (made != null && made[0]) return made;
                made = new BuffDef[specs.Length];
                for (int i = 0; i < specs.Length; i++)
                {
                    var d = ScriptableObject.CreateInstance<BuffDef>();
                    d.name = specs[i].name; d.canStack = specs[i].stack; d.isDebuff = specs[i].debuff; d.isHidden = specs[i].hidden;
                    made[i] = d;
                }
                BuffCatalog.Rebuild();
                return made;
            }
        }
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            /// <summary>
            /// In the game these are static fields filled when the content pack loads; here each
            /// property reads GameBuffs.All, which gives BuffDefs made by
            /// ScriptableObject.CreateInstance with only a name and the stack, debuff and hidden
            /// flags set, so buffColor stays white and iconSprite stays null.
            /// </summary>
            public static BuffDef HiddenInvincibility => GameBuffs.All[0];
            public static BuffDef Immune => GameBuffs.All[1];
            public static BuffDef OnFire => GameBuffs.All[2];
            public static BuffDef Entangle => GameBuffs.All[3];
        }

        public static class Items
        {
            static ItemDef boostHp;
            /// <summary>
            /// The game loads BoostHp from its assets; here it is a bare ItemDef made on first
            /// read, with only its name set.
            /// </summary>
            public static ItemDef BoostHp => Make(ref boostHp, "BoostHp");
            public static ItemDef[] all => new[] { BoostHp };
        }

        public static class Artifacts
        {
            static ArtifactDef randomSurvivor;
            public static ArtifactDef randomSurvivorOnRespawnArtifactDef => Make(ref randomSurvivor, "RandomSurvivorOnRespawn");
        }

        // Made on first use, and again if an Engine reset destroyed it.
        static T Make<T>(ref T def, string name) where T : ScriptableObject
        {
            if (!def) { def = ScriptableObject.CreateInstance<T>(); def.name = name; }
            return def;
        }
    }

    public static class DLC1Content
    {
        public static class Buffs
        {
            public static BuffDef StrongerBurn => GameBuffs.All[4];
        }
    }

    public static class JunkContent
    {
        public static class Buffs
        {
            public static BuffDef IgnoreFallDamage => GameBuffs.All[5];
        }
    }
}
