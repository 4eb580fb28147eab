// Stand-in for MonoMod's On.RoR2.EntityStateMachine hooks (MMHOOK_RoR2): hooks wrap the machine's methods, last added outermost.
using System.Collections.Generic;

namespace On.RoR2
{
    public static class EntityStateMachine
    {
        public delegate void orig_SetState(global::RoR2.EntityStateMachine self, global::EntityStates.EntityState newState);
        public delegate void hook_SetState(orig_SetState orig, global::RoR2.EntityStateMachine self, global::EntityStates.EntityState newState);

        static readonly List<hook_SetState> setState = new List<hook_SetState>();
        public static event hook_SetState SetState
        {
            add => setState.Add(value);
            remove => setState.Remove(value);
        }

        /// <summary>
        /// Hooks run only through this call, but MonoMod detours SetState itself so that any call
        /// to it runs them.
        /// </summary>
        internal static void Run(global::RoR2.EntityStateMachine self, global::EntityStates.EntityState newState)
        {
            orig_SetState chain = (s, n) => s.SetState_Orig(n);
            foreach (var hook in setState.ToArray())
            {
                var inner = chain;
                chain = (s, n) => hook(inner, s, n);
            }
            chain(self, newState);
        }
    }
}
