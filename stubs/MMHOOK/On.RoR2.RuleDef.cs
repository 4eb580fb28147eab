// Stand-in for MonoMod's generated hooks for RoR2.RuleDef: FromExpansion (MMHOOK_RoR2).
using System.Collections.Generic;
using R = global::RoR2;

namespace On.RoR2
{
    public static class RuleDef
    {
        public delegate R.RuleDef orig_FromExpansion(R.ExpansionManagement.ExpansionDef expansionDef);
        public delegate R.RuleDef hook_FromExpansion(orig_FromExpansion orig, R.ExpansionManagement.ExpansionDef expansionDef);

        static readonly List<hook_FromExpansion> fromExpansion = new List<hook_FromExpansion>();
        public static event hook_FromExpansion FromExpansion { add => fromExpansion.Add(value); remove => fromExpansion.Remove(value); }

        /// <summary>
        /// Hooks run only through this call, but MonoMod detours FromExpansion itself.
        /// </summary>
        internal static R.RuleDef CallFromExpansion(orig_FromExpansion body, R.ExpansionManagement.ExpansionDef def)
        {
            orig_FromExpansion f = body;
            foreach (var hook in fromExpansion.ToArray()) { var inner = f; f = d => hook(inner, d); }
            return f(def);
        }
    }
}
