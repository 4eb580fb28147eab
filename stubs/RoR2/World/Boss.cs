// Stand-in for RoR2's boss fights (the game): CombatSquad (members and their defeat), BossGroup (the boss bar's numbers, the drop), InstanceTracker.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    // Live instances of a component type, registered by the components themselves.
    public static class InstanceTracker
    {
        static readonly Dictionary<Type, System.Collections.IList> lists = new Dictionary<Type, System.Collections.IList>();

        static List<T> ListOf<T>()
        {
            if (!lists.TryGetValue(typeof(T), out var l)) lists[typeof(T)] = l = new List<T>();
            return (List<T>)l;
        }

        public static void Add<T>(T instance) where T : MonoBehaviour { var l = ListOf<T>(); if (!l.Contains(instance)) l.Add(instance); }
        public static void Remove<T>(T instance) where T : MonoBehaviour => ListOf<T>().Remove(instance);
        public static List<T> GetInstancesList<T>() where T : MonoBehaviour => ListOf<T>();
    }

    // A group of masters fought together; defeated (on the server) once every member has died.
    public class CombatSquad : NetworkBehaviour
    {
        readonly List<CharacterMaster> members = new List<CharacterMaster>();
        public IReadOnlyList<CharacterMaster> readOnlyMembersList => members;
        public int memberCount => members.Count;
        public bool defeatedServer { get; private set; }
        public event Action<CharacterMaster> onMemberAddedServer;
        public event Action<CharacterMaster, DamageReport> onMemberDefeatedServer;
        public event Action onDefeatedServer;

        void OnEnable() => GlobalEventManager.onCharacterDeathGlobal += OnDeath;
        void OnDisable() => GlobalEventManager.onCharacterDeathGlobal -= OnDeath;

        public bool ContainsMember(CharacterMaster master) => master && members.Contains(master);

        public void AddMember(CharacterMaster master)
        {
            if (!master || members.Contains(master)) return;
            members.Add(master);
            onMemberAddedServer?.Invoke(master);
        }

        void OnDeath(DamageReport report)
        {
            if (report == null || !report.victimMaster) return;
            int i = members.IndexOf(report.victimMaster);
            if (i >= 0) Lose(i, report);
        }

        void Lose(int index, DamageReport report)
        {
            var master = members[index];
            members.RemoveAt(index);
            onMemberDefeatedServer?.Invoke(master ? master : null, report);
            if (members.Count == 0 && !defeatedServer && NetworkServer.active)
            {
                defeatedServer = true;
                onDefeatedServer?.Invoke();
            }
        }

        // A member whose master is gone (destroyed without a death) counts as defeated too.
        void FixedUpdate()
        {
            for (int i = members.Count - 1; i >= 0; i--)
                if (!members[i]) Lose(i, null);
        }
    }

    // A squad shown as a boss: the bar's name and health totals, and the boss drop when it falls.
    public class BossGroup : NetworkBehaviour
    {
        struct BossMemory
        {
            public CharacterMaster cachedMaster;
            public CharacterBody cachedBody;
            public float maxObservedMaxHealth;
        }

        public PickupDropTable dropTable;
        public float bossDropChance = 0.15f;
        public bool scaleRewardsByPlayerCount = true, shouldDisplayHealthBarOnHud = true, shouldCreateObjectiveEntry = true;
        public Transform dropPosition;
        public string bestObservedName = "", bestObservedSubtitle = "";
        public float totalMaxObservedMaxHealth, totalObservedHealth;

        BossMemory[] bossMemories = new BossMemory[0];
        Xoroshiro128Plus rng;

        public CombatSquad combatSquad => GetComponent<CombatSquad>();

        void OnEnable() => InstanceTracker.Add(this);
        void OnDisable() => InstanceTracker.Remove(this);

        void Start()
        {
            var squad = combatSquad;
            if (!NetworkServer.active || !squad) return;
            rng = new Xoroshiro128Plus(Run.instance ? Run.instance.treasureRng.nextUlong : 0);
            squad.onMemberAddedServer += m => { if (m) m.isBoss = true; };
            squad.onDefeatedServer += OnDefeatedServer;
        }

        // Starts the bar afresh (a new phase): names and observed maxima from the members as they are now.
        public void ResetBossBar()
        {
            bestObservedName = "";
            bestObservedSubtitle = "";
            totalMaxObservedMaxHealth = 0f;
            for (int i = 0; i < bossMemories.Length; i++)
                bossMemories[i].maxObservedMaxHealth = bossMemories[i].cachedBody && bossMemories[i].cachedBody.healthComponent ? bossMemories[i].cachedBody.healthComponent.fullCombinedHealth : 0f;
            Observe();
        }

        void Observe()
        {
            var squad = combatSquad;
            var masters = squad ? squad.readOnlyMembersList : (IReadOnlyList<CharacterMaster>)new CharacterMaster[0];
            var memories = new List<BossMemory>();
            totalObservedHealth = 0f;
            float totalMax = 0f;
            foreach (var master in masters)
            {
                if (!master) continue;
                var memory = bossMemories.FirstOrDefault(m => m.cachedMaster == master);
                memory.cachedMaster = master;
                memory.cachedBody = master.GetBody();
                var health = memory.cachedBody ? memory.cachedBody.healthComponent : null;
                if (health)
                {
                    memory.maxObservedMaxHealth = Mathf.Max(memory.maxObservedMaxHealth, health.fullCombinedHealth);
                    totalObservedHealth += Mathf.Max(0f, health.health);
                }
                totalMax += memory.maxObservedMaxHealth;
                memories.Add(memory);
                if (memory.cachedBody && string.IsNullOrEmpty(bestObservedName))
                {
                    bestObservedName = memory.cachedBody.GetDisplayName();
                    bestObservedSubtitle = Language.GetString(memory.cachedBody.subtitleNameToken);
                }
            }
            bossMemories = memories.ToArray();
            totalMaxObservedMaxHealth = Mathf.Max(totalMaxObservedMaxHealth, totalMax);
        }

        void FixedUpdate() => Observe();

        // The boss drop: one roll per player (or one), each a droplet from dropPosition.
        void OnDefeatedServer()
        {
            if (!dropTable || !dropPosition || rng == null) return;
            int rolls = scaleRewardsByPlayerCount && Run.instance ? Mathf.Max(1, Run.instance.participatingPlayerCount) : 1;
            for (int i = 0; i < rolls; i++)
            {
                // A roll above bossDropChance drops nothing here, so with the default 0.15 about
                // 85 of every 100 rolls give no item; in RoR2's BossGroup every roll drops an
                // item, and bossDropChance only decides whether it is one of the boss's own drops
                // rather than the table's pick.
                if (rng.nextNormalizedFloat > bossDropChance) continue;
                var pickup = dropTable.GeneratePickup(rng);
                if (pickup.pickupIndex == PickupIndex.none) continue;
                var velocity = Quaternion.Euler(0f, 360f * i / rolls, 0f) * (Vector3.forward * 5f) + Vector3.up * 20f;
                PickupDropletController.CreatePickupDroplet(pickup, dropPosition.position, velocity);
            }
        }
    }
}
