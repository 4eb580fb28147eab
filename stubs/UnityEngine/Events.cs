// Stand-in for UnityEngine.Events (the engine): UnityAction delegates and UnityEvents holding their listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    // Persistent calls are the ones set up on an asset (target object and method name); they run before runtime listeners.
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<Object> targets = new List<Object>();
        [SerializeField] List<string> methods = new List<string>();
        [SerializeField] List<UnityEventCallState> states = new List<UnityEventCallState>();
        public void SetPersistentListenerState(int index, UnityEventCallState state) => states[index] = state;
        public int GetPersistentEventCount() => targets.Count;
        public Object GetPersistentTarget(int index) => targets[index];
        public string GetPersistentMethodName(int index) => methods[index];
        protected void InvokePersistent(object[] args)
        {
            for (int i = 0; i < targets.Count; i++)
            {
                if (!targets[i] || states[i] == UnityEventCallState.Off) continue;
                var m = targets[i].GetType().GetMethod(methods[i], System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                try { m?.Invoke(targets[i], m.GetParameters().Length == 0 ? null : args); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }
    }

    // Listeners run in the order they were added; one that throws is logged and the rest still run.
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// This stub has no RemoveListener or RemoveAllListeners, which Unity's UnityEvent has, so
        /// a listener added here stays for the event's lifetime.
        /// </summary>
        [NonSerialized] List<UnityAction> list;
        List<UnityAction> calls => list ??= new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { InvokePersistent(null); foreach (var c in calls.ToArray()) try { c(); } catch (Exception e) { Debug.LogException(e); } }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> list;
        List<UnityAction<T0>> calls => list ??= new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 a) { InvokePersistent(new object[] { a }); foreach (var c in calls.ToArray()) try { c(a); } catch (Exception e) { Debug.LogException(e); } }
    }

    /// <summary>
    /// This two-argument event has no AddListener or Invoke in this stub, unlike Unity's
    /// UnityEvent&lt;T0, T1&gt;.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
    }
}
