// Stand-in for MonoMod's generated hook for RoR2.UI.SurvivorIconController.Rebuild (MMHOOK_RoR2).
using System.Collections.Generic;
using Self = RoR2.UI.SurvivorIconController;

namespace On.RoR2.UI
{
    public static class SurvivorIconController
    {
        public delegate void orig_Rebuild(Self self);
        public delegate void hook_Rebuild(orig_Rebuild orig, Self self);
        static readonly List<hook_Rebuild> hooks = new List<hook_Rebuild>();
        public static event hook_Rebuild Rebuild { add => hooks.Add(value); remove => hooks.Remove(value); }

        /// <summary>
        /// Unlike MonoMod, which detours Rebuild itself, hooks run only here.
        /// </summary>
        internal static void CallRebuild(orig_Rebuild body, Self self)
        {
            orig_Rebuild f = body;
            foreach (var hook in hooks.ToArray()) { var inner = f; f = s => hook(inner, s); }
            f(self);
        }
    }
}
