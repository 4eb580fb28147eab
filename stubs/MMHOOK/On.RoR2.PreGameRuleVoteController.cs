// Stand-in for MonoMod's generated hooks for RoR2.PreGameRuleVoteController: Start, SetVote (MMHOOK_RoR2).
using System.Collections.Generic;
using R = global::RoR2;

namespace On.RoR2
{
    public static class PreGameRuleVoteController
    {
        public delegate void orig_Start(R.PreGameRuleVoteController self);
        public delegate void hook_Start(orig_Start orig, R.PreGameRuleVoteController self);
        public delegate void orig_SetVote(R.PreGameRuleVoteController self, int ruleIndex, int choiceValue);
        public delegate void hook_SetVote(orig_SetVote orig, R.PreGameRuleVoteController self, int ruleIndex, int choiceValue);

        static readonly List<hook_Start> start = new List<hook_Start>();
        static readonly List<hook_SetVote> setVote = new List<hook_SetVote>();
        public static event hook_Start Start { add => start.Add(value); remove => start.Remove(value); }
        public static event hook_SetVote SetVote { add => setVote.Add(value); remove => setVote.Remove(value); }

        /// <summary>
        /// Hooks run only through these two calls, but MonoMod detours Start and SetVote themselves
        /// so that any call to them runs the hooks.
        /// </summary>
        internal static void CallStart(orig_Start body, R.PreGameRuleVoteController self)
        {
            orig_Start f = body;
            foreach (var hook in start.ToArray()) { var inner = f; f = s => hook(inner, s); }
            f(self);
        }

        internal static void CallSetVote(orig_SetVote body, R.PreGameRuleVoteController self, int ruleIndex, int choiceValue)
        {
            orig_SetVote f = body;
            foreach (var hook in setVote.ToArray()) { var inner = f; f = (s, r, c) => hook(inner, s, r, c); }
            f(self, ruleIndex, choiceValue);
        }
    }
}
