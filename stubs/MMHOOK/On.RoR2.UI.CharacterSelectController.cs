// Stand-in for MonoMod's generated hooks for RoR2.UI.CharacterSelectController.Awake and RebuildLocal (MMHOOK_RoR2).
using System.Collections.Generic;
using Self = RoR2.UI.CharacterSelectController;

namespace On.RoR2.UI
{
    public static class CharacterSelectController
    {
        public delegate void orig_Awake(Self self);
        public delegate void hook_Awake(orig_Awake orig, Self self);
        public delegate void orig_RebuildLocal(Self self, bool deselectButtons);
        public delegate void hook_RebuildLocal(orig_RebuildLocal orig, Self self, bool deselectButtons);
        static readonly List<hook_Awake> awake = new List<hook_Awake>();
        static readonly List<hook_RebuildLocal> rebuildLocal = new List<hook_RebuildLocal>();
        public static event hook_Awake Awake { add => awake.Add(value); remove => awake.Remove(value); }
        public static event hook_RebuildLocal RebuildLocal { add => rebuildLocal.Add(value); remove => rebuildLocal.Remove(value); }

        /// <summary>
        /// Hooks run only through these two calls, but MonoMod detours Awake and RebuildLocal
        /// themselves.
        /// </summary>
        internal static void CallAwake(orig_Awake body, Self self)
        {
            orig_Awake f = body;
            foreach (var hook in awake.ToArray()) { var inner = f; f = s => hook(inner, s); }
            f(self);
        }
        internal static void CallRebuildLocal(orig_RebuildLocal body, Self self, bool deselectButtons)
        {
            orig_RebuildLocal f = body;
            foreach (var hook in rebuildLocal.ToArray()) { var inner = f; f = (s, d) => hook(inner, s, d); }
            f(self, deselectButtons);
        }
    }
}
