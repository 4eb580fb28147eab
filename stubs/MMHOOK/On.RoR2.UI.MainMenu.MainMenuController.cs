// Stand-in for MonoMod's generated hook for RoR2.UI.MainMenu.MainMenuController.Start (MMHOOK_RoR2).
using System.Collections.Generic;
using Self = RoR2.UI.MainMenu.MainMenuController;

namespace On.RoR2.UI.MainMenu
{
    public static class MainMenuController
    {
        public delegate void orig_Start(Self self);
        public delegate void hook_Start(orig_Start orig, Self self);
        static readonly List<hook_Start> hooks = new List<hook_Start>();
        public static event hook_Start Start { add => hooks.Add(value); remove => hooks.Remove(value); }

        /// <summary>
        /// Unlike MonoMod, which detours Start itself, hooks run only here.
        /// </summary>
        internal static void CallStart(orig_Start body, Self self)
        {
            orig_Start f = body;
            foreach (var hook in hooks.ToArray()) { var inner = f; f = s => hook(inner, s); }
            f(self);
        }
    }
}
