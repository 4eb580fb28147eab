// Stand-in for the game's application object and small shared enums (RoR2): RoR2Application, FadeToBlackManager, LayerIndex, HullMask, CostTypeIndex.
using System;
using UnityEngine;

namespace RoR2
{
    public class RoR2Application : MonoBehaviour
    {
        public static RoR2Application instance;
        public static bool loadFinished;
        public static event Action onLoad;
        public static event Action onFixedUpdate;

        // The game finishing its start-up: makes the persistent application object, registers the
        // console commands of opted-in assemblies and raises onLoad (once).
        public static RoR2Application Boot()
        {
            if (!instance)
            {
                var go = new GameObject("RoR2Application");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<RoR2Application>();
            }
            Console.RegisterAll();
            if (!loadFinished)
            {
                loadFinished = true;
                onLoad?.Invoke();
            }
            return instance;
        }

        void Awake() { if (!instance) instance = this; }
        void Update() => FadeToBlackManager.Tick(Time.unscaledDeltaTime);
        void FixedUpdate() => onFixedUpdate?.Invoke();
    }

    public static class FadeToBlackManager
    {
        // Each open fade request counts; the screen's black alpha moves towards 1 while any is open, else towards 0.
        public static int fadeCount;
        static float alpha;
        public const float fadeSpeed = 4f;

        public static void ForceFullBlack() => alpha = 1f;
        public static void Tick(float dt) => alpha = Mathf.MoveTowards(alpha, fadeCount > 0 ? 1f : 0f, fadeSpeed * dt);
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => (LayerMask)(1 << intVal);
        // Each game layer also names its engine layer.
        LayerIndex(int i, string name) { intVal = i; LayerMask.layerNames[i] = name; }

        public static readonly LayerIndex defaultLayer = new LayerIndex(0, "Default");
        public static readonly LayerIndex fakeActor = new LayerIndex(6, "FakeActor");
        public static readonly LayerIndex playerFakeActor = new LayerIndex(8, "PlayerFakeActor");
        public static readonly LayerIndex pickups = new LayerIndex(9, "Pickups");
        public static readonly LayerIndex world = new LayerIndex(11, "World");
        public static readonly LayerIndex entityPrecise = new LayerIndex(12, "EntityPrecise");
        public static readonly LayerIndex debris = new LayerIndex(13, "Debris");
        public static readonly LayerIndex playerBody = new LayerIndex(14, "Player");
        public static readonly LayerIndex projectile = new LayerIndex(15, "Projectile");
        public static readonly LayerIndex enemyBody = new LayerIndex(16, "Enemy");
        public static readonly LayerIndex postProcess = new LayerIndex(17, "PostProcess");
        public static readonly LayerIndex ragdoll = new LayerIndex(18, "Ragdoll");
        public static readonly LayerIndex collideWithCharacterHullOnly = new LayerIndex(19, "CollideWithCharacterHullOnly");
    }

    [Flags]
    public enum HullMask { None = 0, Human = 1, Golem = 2, BeetleQueen = 4 }

    public enum CostTypeIndex { None, Money, PercentHealth, LunarCoin, WhiteItem, GreenItem, RedItem, Equipment, VolatileBattery, LunarItemOrEquipment, BossItem, ArtifactShellKillerItem, TreasureCacheItem, TreasureCacheVoidItem, VoidCoin, SoulCost, Count }
}

namespace RoR2.Networking
{
    // Stand-in for the game's network manager; src only imports it (this machine is always the host).
    public class GameNetworkManager : MonoBehaviour { }
}
