// Stand-in for the Unity player loop (the engine): StandIn.Engine steps frames, runs lifecycle, coroutines, deferred Destroy.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static float fixedAccumulator;

        internal static void Register(MonoBehaviour mb) => behaviours.Add(mb);
        internal static void Unregister(MonoBehaviour mb) => behaviours.Remove(mb);
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroy.RemoveAll(p => ReferenceEquals(p.obj, obj));
            pendingDestroy.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-6f; t += dt) Step(dt);
        }

        public static void Step(float dt = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.unscaledTime += dt;
            Time.realtimeSinceStartup += dt;

            // The whole scaled dt feeds the fixed-step accumulator, with no cap like Unity's
            // Time.maximumDeltaTime, so one large dt runs every fixed step it covers in that
            // frame: about 50 FixedUpdate calls for dt 1 with timeScale 1 and fixedDeltaTime 0.02.
            fixedAccumulator += Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.time = Time.fixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                StartPending();
                Each(mb => MonoBehaviour.Call(mb, "FixedUpdate"));
            }
            Time.time = Time.fixedTime + fixedAccumulator;
            Time.deltaTime = dt * Time.timeScale;

            StartPending();
            Each(mb => MonoBehaviour.Call(mb, "Update"));
            Resume(Coroutine.Phase.Update);
            Each(mb => MonoBehaviour.Call(mb, "LateUpdate"));
            Resume(Coroutine.Phase.EndOfFrame);
            RunDestroys();
            Input.EndFrame();
        }

        static void StartPending()
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.started && mb.Runs) { mb.started = true; MonoBehaviour.Call(mb, "Start"); }
        }
        static void Each(Action<MonoBehaviour> a)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.Runs) a(mb);
        }
        static void Resume(Coroutine.Phase phase)
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.destroyed || mb.coroutines.Count == 0 || !mb.gameObject.activeInHierarchy) continue;
                foreach (var co in mb.coroutines.ToArray())
                    if (co.Ready(phase)) co.Advance();
            }
        }
        static void RunDestroys()
        {
            var due = pendingDestroy.Where(p => p.at <= Time.time).ToList();
            pendingDestroy.RemoveAll(p => p.at <= Time.time);
            foreach (var p in due) if (p.obj) p.obj.DestroyNow();
        }
    }
}
