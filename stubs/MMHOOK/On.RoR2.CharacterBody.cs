// Stand-in for MonoMod's On.RoR2.CharacterBody hooks (MMHOOK_RoR2): hooks wrap the body's methods, last added outermost.
using System.Collections.Generic;

namespace On.RoR2
{
    public static class CharacterBody
    {
        public delegate void orig_OnSkillActivated(global::RoR2.CharacterBody self, global::RoR2.GenericSkill skill);
        public delegate void hook_OnSkillActivated(orig_OnSkillActivated orig, global::RoR2.CharacterBody self, global::RoR2.GenericSkill skill);

        static readonly List<hook_OnSkillActivated> onSkillActivated = new List<hook_OnSkillActivated>();
        public static event hook_OnSkillActivated OnSkillActivated
        {
            add => onSkillActivated.Add(value);
            remove => onSkillActivated.Remove(value);
        }

        /// <summary>
        /// Hooks run only through this call, but MonoMod detours the body's real method so that any
        /// call to it runs them.
        /// </summary>
        internal static void Run(global::RoR2.CharacterBody self, global::RoR2.GenericSkill skill)
        {
            orig_OnSkillActivated chain = (s, k) => s.OnSkillActivated_Orig(k);
            foreach (var hook in onSkillActivated.ToArray())
            {
                var inner = chain;
                chain = (s, k) => hook(inner, s, k);
            }
            chain(self, skill);
        }
    }
}
