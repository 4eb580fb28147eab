// Stand-in for MonoMod's generated hooks for RoR2.Run: AdvanceStage, OnServerSceneChanged, OnRuleBookUpdated (MMHOOK_RoR2).
using System.Collections.Generic;
using R = global::RoR2;

namespace On.RoR2
{
    public static class Run
    {
        public delegate void orig_AdvanceStage(R.Run self, R.SceneDef nextScene);
        public delegate void hook_AdvanceStage(orig_AdvanceStage orig, R.Run self, R.SceneDef nextScene);
        public delegate void orig_OnServerSceneChanged(R.Run self, string sceneName);
        public delegate void hook_OnServerSceneChanged(orig_OnServerSceneChanged orig, R.Run self, string sceneName);
        public delegate void orig_OnRuleBookUpdated(R.Run self, R.RuleBook ruleBook);
        public delegate void hook_OnRuleBookUpdated(orig_OnRuleBookUpdated orig, R.Run self, R.RuleBook ruleBook);

        static readonly List<hook_AdvanceStage> advanceStage = new List<hook_AdvanceStage>();
        static readonly List<hook_OnServerSceneChanged> onServerSceneChanged = new List<hook_OnServerSceneChanged>();
        static readonly List<hook_OnRuleBookUpdated> onRuleBookUpdated = new List<hook_OnRuleBookUpdated>();
        public static event hook_AdvanceStage AdvanceStage { add => advanceStage.Add(value); remove => advanceStage.Remove(value); }
        public static event hook_OnServerSceneChanged OnServerSceneChanged { add => onServerSceneChanged.Add(value); remove => onServerSceneChanged.Remove(value); }
        public static event hook_OnRuleBookUpdated OnRuleBookUpdated { add => onRuleBookUpdated.Add(value); remove => onRuleBookUpdated.Remove(value); }

        /// <summary>
        /// Hooks run only through these three calls, but MonoMod detours the Run methods themselves
        /// so that any call to them runs the hooks.
        /// </summary>
        internal static void CallAdvanceStage(orig_AdvanceStage body, R.Run self, R.SceneDef next)
        {
            orig_AdvanceStage f = body;
            foreach (var hook in advanceStage) { var inner = f; f = (s, n) => hook(inner, s, n); }
            f(self, next);
        }

        internal static void CallOnServerSceneChanged(orig_OnServerSceneChanged body, R.Run self, string sceneName)
        {
            orig_OnServerSceneChanged f = body;
            foreach (var hook in onServerSceneChanged) { var inner = f; f = (s, n) => hook(inner, s, n); }
            f(self, sceneName);
        }

        internal static void CallOnRuleBookUpdated(orig_OnRuleBookUpdated body, R.Run self, R.RuleBook book)
        {
            orig_OnRuleBookUpdated f = body;
            foreach (var hook in onRuleBookUpdated) { var inner = f; f = (s, b) => hook(inner, s, b); }
            f(self, book);
        }
    }
}
