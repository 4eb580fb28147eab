// Stand-in for MonoMod's generated hooks for RoR2.ExpansionManagement.ExpansionCatalog: SetExpansions (MMHOOK_RoR2).
using System.Collections.Generic;
using E = global::RoR2.ExpansionManagement;

namespace On.RoR2.ExpansionManagement
{
    public static class ExpansionCatalog
    {
        public delegate void orig_SetExpansions(E.ExpansionDef[] newExpansionDefs);
        public delegate void hook_SetExpansions(orig_SetExpansions orig, E.ExpansionDef[] newExpansionDefs);

        static readonly List<hook_SetExpansions> setExpansions = new List<hook_SetExpansions>();
        public static event hook_SetExpansions SetExpansions { add => setExpansions.Add(value); remove => setExpansions.Remove(value); }

        /// <summary>
        /// Hooks run only through this call, but MonoMod detours SetExpansions itself.
        /// </summary>
        internal static void CallSetExpansions(orig_SetExpansions body, E.ExpansionDef[] defs)
        {
            orig_SetExpansions f = body;
            foreach (var hook in setExpansions.ToArray()) { var inner = f; f = d => hook(inner, d); }
            f(defs);
        }
    }
}
