// Stand-in for RoR2's skills (the game): SkillDef, GenericSkill with stock and recharge, SkillLocator, SkillSlot.
using UnityEngine;
using EntityStates;
using RoR2.Skills;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName = "Weapon";
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, stockToConsume = 1;
    }
}

namespace RoR2
{
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public class GenericSkill : MonoBehaviour
    {
        public SkillDef skillDef;
        public int stock;
        public float rechargeStopwatch;

        public CharacterBody characterBody => GetComponent<CharacterBody>();
        /// <summary>
        /// Stock limit and recharge time come from the SkillDef alone in this stub; the game's
        /// GenericSkill also adds the body's bonus stock and scales the interval by the body's
        /// cooldown modifiers.
        /// </summary>
        public int maxStock => skillDef ? skillDef.baseMaxStock : 1;
        public float finalRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;

        void Start() => stock = maxStock;

        void FixedUpdate() { if (stock < maxStock) RunRecharge(Time.fixedDeltaTime); }

        // Time passing toward the next stock; every full interval gives skillDef.rechargeStock more.
        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) return;
            rechargeStopwatch += dt;
            float interval = finalRechargeInterval;
            while (stock < maxStock && rechargeStopwatch >= interval)
            {
                rechargeStopwatch -= interval;
                stock = Mathf.Min(maxStock, stock + (skillDef ? skillDef.rechargeStock : 1));
                if (interval <= 0f) break;
            }
            if (stock >= maxStock) rechargeStopwatch = 0f;
        }

        // Spends stock and puts the skill's state into its machine; the body hears of it.
        public bool ExecuteIfReady()
        {
            var def = skillDef;
            // Readiness here is only the stock count, whereas the game's SkillDef decides it
            // through its own CanExecute, which this stub's SkillDef lacks.
            if (!def || stock < def.stockToConsume) return false;
            var machine = EntityStateMachine.FindByCustomName(gameObject, def.activationStateMachineName);
            if (!machine || def.activationState.stateType == null) return false;
            var state = EntityStateCatalog.InstantiateState(ref def.activationState);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            if (!machine.SetInterruptState(state, def.interruptPriority)) return false;
            stock -= def.stockToConsume;
            var body = characterBody;
            if (body) body.OnSkillActivated(this);
            return true;
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;

        public GenericSkill GetSkill(SkillSlot slot)
        {
            switch (slot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }
    }
}
