// Stand-in for RoR2's EntityStateMachine and EntityStateCatalog (the game): runs states on the engine loop; state types by index.
// Helper "world" registers the content packs' state types with EntityStateCatalog.SetStateTypes(Type[]).
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;
using StandIn;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        [field: NonSerialized] public EntityState state { get; private set; }
        [NonSerialized] public EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (!gameObject) return null;
            foreach (var m in gameObject.GetComponents<EntityStateMachine>())
                if (m.customName == customName) return m;
            return null;
        }

        void Awake()
        {
            // A copy may carry its prefab's state references; it starts afresh.
            state = null;
            nextState = null;
            var initial = initialStateType.stateType != null ? initialStateType : mainStateType;
            SetState(initial.stateType != null ? EntityStateCatalog.InstantiateState(ref initial) : new Idle());
        }

        void FixedUpdate()
        {
            if (nextState != null) { var next = nextState; nextState = null; SetState(next); }
            state?.FixedUpdate();
        }

        void Update() => state?.Update();

        void OnDestroy()
        {
            var old = state;
            state = null;
            old?.OnExit();
        }

        // Leaves the current state and enters the new one at once (hooked as On.RoR2.EntityStateMachine.SetState).
        public void SetState(EntityState newState) => global::On.RoR2.EntityStateMachine.Run(this, newState);

        internal void SetState_Orig(EntityState newState)
        {
            if (newState == null) return;
            nextState = null;
            newState.outer = this;
            var old = state;
            state = null;
            old?.OnExit();
            state = newState;
            newState.OnEnter();
        }

        public void SetNextState(EntityState newState) { if (newState != null) { newState.outer = this; nextState = newState; } }

        public void SetNextStateToMain() => SetNextState(NewMainState());

        // Queued only when the running state allows that priority.
        public bool SetInterruptState(EntityState newState, InterruptPriority priority)
        {
            if (newState == null) return false;
            if (state != null && state.GetMinimumInterruptPriority() > priority) return false;
            SetNextState(newState);
            return true;
        }

        public bool HasPendingState() => nextState != null;

        public bool IsInMainState()
        {
            var main = mainStateType.stateType;
            return state != null && (main != null ? state.GetType() == main : state is Idle);
        }

        EntityState NewMainState() => mainStateType.stateType != null ? EntityStateCatalog.InstantiateState(ref mainStateType) : new Idle();
    }

    public static class EntityStateCatalog
    {
        static readonly List<Type> types = new List<Type>();
        static readonly Dictionary<Type, int> indexOf = new Dictionary<Type, int>();

        public static void SetStateTypes(Type[] stateTypes)
        {
            types.Clear();
            indexOf.Clear();
            if (stateTypes == null) return;
            foreach (var t in stateTypes)
                if (t != null && typeof(EntityState).IsAssignableFrom(t) && !indexOf.ContainsKey(t)) { indexOf[t] = types.Count; types.Add(t); }
        }

        public static EntityStateIndex GetStateIndex(Type type) => type != null && indexOf.TryGetValue(type, out int i) ? (EntityStateIndex)i : EntityStateIndex.Invalid;

        /// <summary>
        /// Any non-abstract EntityState type is created here by its parameterless constructor,
        /// whether or not SetStateTypes listed it, and no configured field values are set; the
        /// game's catalog makes only registered types and then sets their fields from
        /// EntityStateConfiguration assets.
        /// </summary>
        public static EntityState InstantiateState(Type type)
            => type != null && typeof(EntityState).IsAssignableFrom(type) && !type.IsAbstract ? (EntityState)Activator.CreateInstance(type) : null;
        public static EntityState InstantiateState(ref SerializableEntityStateType type) => InstantiateState(type.stateType);

    }
}
