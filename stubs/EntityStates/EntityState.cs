// Stand-in for the game's EntityStates (RoR2): EntityState lifecycle, BaseState stats, skill and idle states, state types.
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Sleep, Stun, Frozen, Vehicle, Death }

    public enum EntityStateIndex { Invalid = -1 }

    // A state type by assembly-qualified name, as content stores it.
    [Serializable]
    public struct SerializableEntityStateType
    {
        public string _typeName;

        public SerializableEntityStateType(Type type) { _typeName = type != null && typeof(EntityState).IsAssignableFrom(type) ? type.AssemblyQualifiedName : ""; }

        public Type stateType
        {
            get
            {
                if (string.IsNullOrEmpty(_typeName)) return null;
                var t = Type.GetType(_typeName);
                return t != null && typeof(EntityState).IsAssignableFrom(t) ? t : null;
            }
            set => _typeName = value != null && typeof(EntityState).IsAssignableFrom(value) ? value.AssemblyQualifiedName : "";
        }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        protected float age, fixedAge;

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        protected CharacterBody characterBody => Get<CharacterBody>();
        protected CharacterMotor characterMotor => Get<CharacterMotor>();
        protected CharacterDirection characterDirection => Get<CharacterDirection>();
        protected ModelLocator modelLocator => Get<ModelLocator>();
        protected TeamComponent teamComponent => Get<TeamComponent>();
        protected bool isAuthority => characterBody ? characterBody.hasEffectiveAuthority : NetworkServer.active || !NetworkClient.active;

        T Get<T>() where T : Component => outer ? outer.GetComponent<T>() : null;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        protected Animator GetModelAnimator() { var m = GetModelTransform(); return m ? m.GetComponent<Animator>() : null; }
        protected AimAnimator GetAimAnimator() { var m = GetModelTransform(); return m ? m.GetComponent<AimAnimator>() : null; }
        protected TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : TeamIndex.None;
    }

    public class BaseState : EntityState
    {
        /// <summary>
        /// Only damage, move speed and crit are copied in this stub; the game's BaseState also
        /// keeps attack speed, so a state that reads attackSpeedStat finds no such field here.
        /// </summary>
        protected float damageStat, moveSpeedStat, critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            var body = characterBody;
            if (!body) return;
            damageStat = body.damage;
            moveSpeedStat = body.moveSpeed;
            critStat = body.crit;
        }

        protected bool RollCrit() => characterBody ? characterBody.RollCrit() : false;
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;
    }

    // A machine's do-nothing state.
    public class Idle : EntityState { }

    // Held in place for stunDuration, then back to the machine's main state.
    public class StunState : BaseState
    {
        public float stunDuration = 0.35f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (fixedAge >= stunDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}
