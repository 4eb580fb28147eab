// Stand-in for UnityEngine's coroutine types (the engine): Coroutine and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    // A running coroutine: a stack of enumerators and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, EndOfFrame }
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Phase phase;
        float resumeAt;
        Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner; stack.Push(routine);
        }
        internal void Stop() { done = true; stack.Clear(); }

        // Whether the coroutine may resume in the given phase now.
        internal bool Ready(Phase p)
        {
            // This has no frame check, so a coroutine that yields null while Start or Update runs
            // is ready again in the Update pass of the same StandIn.Engine.Step; Unity resumes
            // such a coroutine no sooner than the next frame.
            if (done || p != phase) return false;
            if (Time.time < resumeAt) return false;
            if (waitFor != null && !waitFor.done) return false;
            return true;
        }

        // Runs the routine until its next yield.
        internal void Advance()
        {
            phase = Phase.Update; resumeAt = 0f; waitFor = null;
            while (!done && stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                var y = top.Current;
                switch (y)
                {
                    case null: return;
                    case WaitForSeconds w: resumeAt = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: phase = Phase.EndOfFrame; return;
                    case Coroutine c: waitFor = c; return;
                    case IEnumerator e:
                        stack.Push(e);
                        if (e is CustomYieldInstruction ci) { if (!ci.keepWaiting) stack.Pop(); else return; }
                        continue;
                    default: return;
                }
            }
            if (stack.Count == 0) Finish();
        }
        void Finish()
        {
            done = true; stack.Clear();
            owner.coroutines.Remove(this);
        }
    }
}
