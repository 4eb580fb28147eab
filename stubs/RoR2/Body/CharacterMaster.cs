// Stand-in for RoR2's CharacterMaster, MasterSummon, BaseAI and DeathRewards (the game): masters spawn and respawn their bodies.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using StandIn;

namespace RoR2
{
    [RequireComponent(typeof(Inventory))]
    public class CharacterMaster : NetworkBehaviour
    {
        public struct RespawnArgs
        {
            public Vector3 footPosition;
            public Quaternion rotation;
            public bool wasRevivedMidStage;
        }

        static readonly List<CharacterMaster> instances = new List<CharacterMaster>();
        public static IReadOnlyList<CharacterMaster> readOnlyInstancesList => instances;

        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.None;
        public MasterCatalog.MasterIndex masterIndex = MasterCatalog.MasterIndex.none;
        public uint money;
        public float level = 1f;
        public bool isBoss;
        // Set by ScaleDifficultyAsBoss; the body multiplies its health by it.
        internal float bossHealthMultiplier = 1f, bossScaleValue;

        [NonSerialized] GameObject bodyInstanceObject;

        public Inventory inventory => GetComponent<Inventory>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();

        void OnEnable() { if (!instances.Contains(this)) instances.Add(this); }
        void OnDisable() => instances.Remove(this);

        public GameObject GetBodyObject() => bodyInstanceObject ? bodyInstanceObject : null;
        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;

        // Makes a body from bodyPrefab standing at the point, on this master's team.
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab) return null;
            if (bodyInstanceObject) DestroyBody();
            var go = UnityEngine.Object.Instantiate(bodyPrefab, position, rotation);
            var body = go.GetComponent<CharacterBody>();
            if (!body) { UnityEngine.Object.Destroy(go); return null; }
            body.masterObject = gameObject;
            var team = go.GetComponent<TeamComponent>();
            if (team) team.teamIndex = teamIndex;
            var health = go.GetComponent<HealthComponent>();
            body.RecalculateStats();
            if (health) health.health = body.maxHealth;
            bodyInstanceObject = go;
            if (go.GetComponent<NetworkIdentity>()) NetworkServer.Spawn(go);
            return body;
        }

        public CharacterBody Respawn(Vector3 footPosition, Quaternion rotation, bool wasRevivedMidStage = false)
        {
            var args = new RespawnArgs { footPosition = footPosition, rotation = rotation, wasRevivedMidStage = wasRevivedMidStage };
            return Respawn(ref args);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CharacterBody Respawn(ref RespawnArgs args)
        {
            DestroyBody();
            return SpawnBody(args.footPosition, args.rotation);
        }

        public void DestroyBody()
        {
            if (bodyInstanceObject) UnityEngine.Object.Destroy(bodyInstanceObject);
            bodyInstanceObject = null;
        }

        internal void OnBodyDeath(CharacterBody body)
        {
            if (body && body.gameObject == bodyInstanceObject) bodyInstanceObject = null;
        }

        // Not defined in src nor known here beyond its call: the first value multiplies the body's health,
        // the flag marks a boss; the second value is only kept.
        public void ScaleDifficultyAsBoss(float healthMultiplier, float bossScale, bool boss)
        {
            bossHealthMultiplier *= Mathf.Max(0f, healthMultiplier);
            bossScaleValue = bossScale;
            isBoss |= boss;
            var body = GetBody();
            if (body) body.MarkAllStatsDirty();
        }

    }

    public class MasterSummon
    {
        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public GameObject summonerBodyObject;
        public TeamIndex? teamIndexOverride;
        public bool ignoreTeamMemberLimit, useAmbientLevel;
        public Action<CharacterMaster> preSpawnSetupCallback;

        // A master from the prefab on the summoner's team (or the override), following the summoner, with its body at the point.
        public CharacterMaster Perform()
        {
            // ignoreTeamMemberLimit and useAmbientLevel are never read in this stub. In the game,
            // a summon can be refused when its team is full, and useAmbientLevel sets the summon's
            // level from the run.
            if (!masterPrefab || !masterPrefab.GetComponent<CharacterMaster>()) return null;
            var summoner = summonerBodyObject ? summonerBodyObject.GetComponent<CharacterBody>() : null;
            var go = UnityEngine.Object.Instantiate(masterPrefab, position, rotation);
            var master = go.GetComponent<CharacterMaster>();
            master.teamIndex = teamIndexOverride ?? (summoner && summoner.teamComponent ? summoner.teamComponent.teamIndex : master.teamIndex);
            if (summonerBodyObject)
                foreach (var ai in go.GetComponents<CharacterAI.BaseAI>()) ai.leader.gameObject = summonerBodyObject;
            preSpawnSetupCallback?.Invoke(master);
            if (go.GetComponent<NetworkIdentity>()) NetworkServer.Spawn(go);
            master.SpawnBody(position, rotation);
            return master;
        }
    }

    public class DeathRewards : MonoBehaviour
    {
        public PickupDropTable bossDropTable;
    }
}

namespace RoR2.CharacterAI
{
    public class BaseAI : MonoBehaviour
    {
        public class Target
        {
            public GameObject gameObject;
        }

        public Target leader = new Target();

        // A copy from a prefab gets its own target, not the prefab's.
        void Awake() => leader = new Target { gameObject = leader?.gameObject };
    }
}
