// Stand-in for MonoMod's generated hook for RoR2.Stage.OnEnable (MMHOOK_RoR2).
using System.Collections.Generic;

namespace On.RoR2
{
    public static class Stage
    {
        public delegate void orig_OnEnable(global::RoR2.Stage self);
        public delegate void hook_OnEnable(orig_OnEnable orig, global::RoR2.Stage self);
        static readonly List<hook_OnEnable> onEnable = new List<hook_OnEnable>();
        public static event hook_OnEnable OnEnable { add => onEnable.Add(value); remove => onEnable.Remove(value); }

        /// <summary>
        /// Unlike MonoMod, hooks run only when this is called.
        /// </summary>
        internal static void Call(orig_OnEnable body, global::RoR2.Stage self)
        {
            orig_OnEnable f = body;
            foreach (var hook in onEnable) { var inner = f; f = s => hook(inner, s); }
            f(self);
        }
    }
}
