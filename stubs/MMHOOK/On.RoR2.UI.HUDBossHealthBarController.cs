// Stand-in for MonoMod's generated hook for RoR2.UI.HUDBossHealthBarController.LateUpdate (MMHOOK_RoR2).
using System.Collections.Generic;
using Self = RoR2.UI.HUDBossHealthBarController;

namespace On.RoR2.UI
{
    public static class HUDBossHealthBarController
    {
        public delegate void orig_LateUpdate(Self self);
        public delegate void hook_LateUpdate(orig_LateUpdate orig, Self self);
        static readonly List<hook_LateUpdate> hooks = new List<hook_LateUpdate>();
        public static event hook_LateUpdate LateUpdate { add => hooks.Add(value); remove => hooks.Remove(value); }

        /// <summary>
        /// Unlike MonoMod, which detours LateUpdate itself, hooks run only through this call.
        /// </summary>
        internal static void CallLateUpdate(orig_LateUpdate body, Self self)
        {
            orig_LateUpdate f = body;
            foreach (var hook in hooks.ToArray()) { var inner = f; f = s => hook(inner, s); }
            f(self);
        }
    }
}
