// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (the engine): lifecycle by reflection, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectValue;
        public GameObject gameObject => gameObjectValue;
        public Transform transform => gameObjectValue?.transform;
        public override string name { get => gameObjectValue?.name; set { if (gameObjectValue != null) gameObjectValue.name = value; } }
        public bool CompareTag(string t) => gameObjectValue.tag == t;

        public T GetComponent<T>() => gameObjectValue.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectValue.GetComponent(type);
        public Component GetComponent(string type) => gameObjectValue.GetComponent(type);
        public T[] GetComponents<T>() => gameObjectValue.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObjectValue.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObjectValue.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObjectValue.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectValue.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObjectValue.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObjectValue.GetComponentInParent<T>(includeInactive);

        // Hooks the GameObject calls when this component becomes active / inactive in the hierarchy or is destroyed.
        internal virtual void OnActivated() { }
        internal virtual void OnDeactivated() { }
        internal virtual void DestroyComponent(bool wasActive) { destroyed = true; }

        internal override void DestroyNow()
        {
            // Destroying a Transform returns here without any message; Unity also refuses it but
            // logs an error saying the Transform can't be destroyed.
            if (destroyed || this is Transform) return;
            DestroyComponent(gameObjectValue.activeInHierarchy);
            gameObjectValue.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set { if (enabledValue == value) return; enabledValue = value; EnabledChanged(); }
        }
        internal virtual void EnabledChanged() { }
        public bool isActiveAndEnabled => enabledValue && !destroyed && gameObjectValue.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enableCalled, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal override void OnActivated()
        {
            if (destroyed) return;
            if (!awoken) { awoken = true; Call(this, "Awake"); }
            if (enabledValue && !enableCalled && !destroyed && gameObjectValue.activeInHierarchy) { enableCalled = true; Call(this, "OnEnable"); }
        }
        internal override void OnDeactivated()
        {
            if (enableCalled) { enableCalled = false; Call(this, "OnDisable"); }
            StopAllCoroutines();
        }
        internal override void EnabledChanged()
        {
            if (!awoken || destroyed || !gameObjectValue.activeInHierarchy) return;
            if (enabledValue && !enableCalled) { enableCalled = true; Call(this, "OnEnable"); }
            else if (!enabledValue && enableCalled) { enableCalled = false; Call(this, "OnDisable"); }
        }
        internal override void DestroyComponent(bool wasActive)
        {
            if (destroyed) return;
            if (enableCalled) { enableCalled = false; Call(this, "OnDisable"); }
            if (awoken) Call(this, "OnDestroy");
            StopAllCoroutines();
            destroyed = true;
            StandIn.Engine.Unregister(this);
        }

        // True when the engine loop should call Update & co on this behaviour.
        internal bool Runs => !destroyed && enableCalled && enabledValue && gameObjectValue.activeInHierarchy;

        // --- reflection-found messages ---
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        // The most derived instance method of that name; one taking `args` parameters is preferred.
        static MethodInfo FindMessage(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name + args), out var m)) return m;
            MethodInfo other = null;
            for (var t = type; t != null && m == null; t = t.BaseType)
                foreach (var c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (c.Name != name || c.IsGenericMethodDefinition) continue;
                    int n = c.GetParameters().Length;
                    if (n == args) { m = c; break; }
                    if (n <= 1 && other == null) other = c;
                }
            return methods[(type, name + args)] = m ?? other;
        }
        // Calls a message method by name (Awake, Update, ...); an exception is logged, as the engine does.
        internal static void Call(object target, string name, object arg = null)
        {
            var m = FindMessage(target.GetType(), name, arg == null ? 0 : 1);
            if (m == null) return;
            try
            {
                var ps = m.GetParameters();
                var r = m.Invoke(target, ps.Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e && name == "Start" && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }

        // --- coroutines ---
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObjectValue.activeInHierarchy || destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Advance();
            return co;
        }
        /// <summary>
        /// Only a Coroutine handle can be stopped in this stub; Unity also has StopCoroutine
        /// overloads that take the IEnumerator or the method name.
        /// </summary>
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.Stop(); coroutines.Remove(routine); } }
        public void StopAllCoroutines()
        {
            foreach (var c in coroutines.ToArray()) c.Stop();
            coroutines.Clear();
        }

    }
}
