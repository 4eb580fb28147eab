// Stand-in for RoR2's director (the game): weighted choices, spawn cards, card decks and pools, placement, DirectorCore, SceneDirector, CombatDirector.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ExpansionManagement;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    [Serializable]
    public struct RangeFloat
    {
        public float min, max;
        public float RandomValue(Xoroshiro128Plus rng) => rng.RangeFloat(min, max);
    }

    // Values with weights; a normalized number in [0, 1) picks one in proportion to its weight.
    public class WeightedSelection<T>
    {
        public struct ChoiceInfo { public T value; public float weight; }

        readonly List<ChoiceInfo> choices;
        public WeightedSelection(int capacity = 8) => choices = new List<ChoiceInfo>(capacity);

        public int Count => choices.Count;
        public float totalWeight => choices.Sum(c => c.weight);
        public void AddChoice(T value, float weight) => choices.Add(new ChoiceInfo { value = value, weight = weight });
        public void AddChoice(ChoiceInfo choice) => choices.Add(choice);
        public void RemoveChoice(int index) => choices.RemoveAt(index);
        public void Clear() => choices.Clear();
        public ChoiceInfo GetChoice(int index) => choices[index];

        public int EvaluateToChoiceIndex(float normalizedIndex)
        {
            if (choices.Count == 0) throw new InvalidOperationException("no choices");
            float target = Mathf.Clamp01(normalizedIndex) * totalWeight, sum = 0f;
            for (int i = 0; i < choices.Count; i++)
            {
                sum += choices[i].weight;
                if (target < sum) return i;
            }
            for (int i = choices.Count - 1; i >= 0; i--) if (choices[i].weight > 0f) return i;
            return choices.Count - 1;
        }

        public T Evaluate(float normalizedIndex) => choices[EvaluateToChoiceIndex(normalizedIndex)].value;
    }

    public abstract class SpawnCard : ScriptableObject
    {
        public struct SpawnResult { public GameObject spawnedInstance; public DirectorSpawnRequest spawnRequest; public Vector3 position; public bool success; }

        public GameObject prefab;
        public bool sendOverNetwork;
        public HullClassification hullSize;
        public MapNodeGroup.GraphType nodeGraphType;
        public NodeFlags requiredFlags, forbiddenFlags;
        public int directorCreditCost;
        public bool occupyPosition;
        public ExpansionDef requiredExpansion;

        public virtual SpawnResult DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest request)
        {
            var go = prefab ? Instantiate(prefab, position, rotation) : null;
            if (go && sendOverNetwork && NetworkServer.active) NetworkServer.Spawn(go);
            return new SpawnResult { spawnedInstance = go, spawnRequest = request, position = position, success = go };
        }
    }

    public class InteractableSpawnCard : SpawnCard
    {
        public bool orientToFloor, slightlyRandomizeOrientation;

        /// <summary>
        /// orientToFloor is never read in this stub, so an interactable always keeps its upright or
        /// turned rotation, unlike RoR2, where that flag tilts the object to match the ground
        /// beneath it.
        /// </summary>
        public override SpawnResult DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest request)
        {
            if (slightlyRandomizeOrientation && request.rng != null) rotation = Quaternion.Euler(0f, request.rng.RangeFloat(-15f, 15f), 0f) * rotation;
            return base.DoSpawn(position, rotation, request);
        }
    }

    // Spawns a master (prefab) whose body stands at the spot.
    public class CharacterSpawnCard : SpawnCard
    {
        public override SpawnResult DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest request)
        {
            var master = prefab ? new MasterSummon
            {
                masterPrefab = prefab, position = position, rotation = rotation,
                teamIndexOverride = request.teamIndexOverride, ignoreTeamMemberLimit = request.ignoreTeamMemberLimit, useAmbientLevel = true,
            }.Perform() : null;
            return new SpawnResult { spawnedInstance = master ? master.gameObject : null, spawnRequest = request, position = position, success = master };
        }
    }

    public class DirectorCard
    {
        public SpawnCard spawnCard;
        public int selectionWeight = 1;
        public DirectorCore.MonsterSpawnDistance spawnDistance;
        public int minimumStageCompletions;

        public SpawnCard GetSpawnCard() => spawnCard;
        public int cost => spawnCard ? spawnCard.directorCreditCost : 0;

        // Enough stages cleared and the card's expansion (if any) on.
        public bool IsAvailable()
        {
            if (!spawnCard) return false;
            var run = Run.instance;
            if (run && run.stageClearCount < minimumStageCompletions) return false;
            return !spawnCard.requiredExpansion || !run || run.IsExpansionEnabled(spawnCard.requiredExpansion);
        }
    }

    public class DirectorCardCategorySelection : ScriptableObject
    {
        [Serializable]
        public struct Category
        {
            public string name;
            public DirectorCard[] cards;
            public float selectionWeight;
        }

        public Category[] categories = new Category[0];

        public float SumAllWeightsInCategory(Category category) => (category.cards ?? new DirectorCard[0]).Where(c => c != null && c.IsAvailable()).Sum(c => (float)c.selectionWeight);

        // Every available card, weighted by its share of its category's weight.
        public WeightedSelection<DirectorCard> GenerateDirectorCardWeightedSelection()
        {
            var selection = new WeightedSelection<DirectorCard>();
            foreach (var category in categories ?? new Category[0])
            {
                float sum = SumAllWeightsInCategory(category);
                if (sum <= 0f) continue;
                foreach (var card in category.cards)
                    if (card != null && card.IsAvailable()) selection.AddChoice(card, category.selectionWeight * card.selectionWeight / sum);
            }
            return selection;
        }
    }

    public class FamilyDirectorCardCategorySelection : DirectorCardCategorySelection
    {
    }

    // Categories of decks; a stage draws one category, then one deck from it.
    public class DccsPool : ScriptableObject
    {
        [Serializable] public class PoolEntry { public DirectorCardCategorySelection dccs; public float weight; }
        [Serializable] public class ConditionalPoolEntry : PoolEntry { public ExpansionDef[] requiredExpansions = new ExpansionDef[0]; }
        [Serializable]
        public class Category
        {
            public string name;
            public float categoryWeight = 1f;
            public PoolEntry[] alwaysIncluded = new PoolEntry[0];
            public ConditionalPoolEntry[] includedIfConditionsMet = new ConditionalPoolEntry[0];
            public PoolEntry[] includedIfNoConditionsMet = new PoolEntry[0];
        }

        public Category[] poolCategories = new Category[0];

        // The decks a category offers this run: the always-included ones, plus the conditional ones whose expansions are on (or, if none, the fallback ones).
        public static List<PoolEntry> Entries(Category category)
        {
            var run = Run.instance;
            var met = (category.includedIfConditionsMet ?? new ConditionalPoolEntry[0])
                .Where(e => e != null && e.dccs && (e.requiredExpansions ?? new ExpansionDef[0]).All(x => !x || !run || run.IsExpansionEnabled(x))).Cast<PoolEntry>().ToList();
            var list = (category.alwaysIncluded ?? new PoolEntry[0]).Where(e => e != null && e.dccs).ToList();
            list.AddRange(met.Count > 0 ? met : (category.includedIfNoConditionsMet ?? new PoolEntry[0]).Where(e => e != null && e.dccs));
            return list;
        }

        public DirectorCardCategorySelection Pick(Xoroshiro128Plus rng)
        {
            var categories = new WeightedSelection<Category>();
            foreach (var c in poolCategories ?? new Category[0]) if (c != null && c.categoryWeight > 0f && Entries(c).Count > 0) categories.AddChoice(c, c.categoryWeight);
            if (categories.Count == 0) return null;
            var entries = new WeightedSelection<DirectorCardCategorySelection>();
            foreach (var e in Entries(categories.Evaluate(rng.nextNormalizedFloat))) entries.AddChoice(e.dccs, e.weight);
            return entries.Count > 0 ? entries.Evaluate(rng.nextNormalizedFloat) : null;
        }
    }

    public class DirectorPlacementRule
    {
        public enum PlacementMode { Direct, Approximate, ApproximateSimple, NearestNode, Random, Count }

        public PlacementMode placementMode;
        public Vector3 position;
        public Transform spawnOnTarget;
        public float minDistance, maxDistance;
        public Vector3 targetPosition => spawnOnTarget ? spawnOnTarget.position : position;
    }

    public class DirectorSpawnRequest
    {
        public SpawnCard spawnCard;
        public DirectorPlacementRule placementRule;
        public Xoroshiro128Plus rng;
        public TeamIndex? teamIndexOverride;
        public bool ignoreTeamMemberLimit;
        public Action<SpawnCard.SpawnResult> onSpawnedServer;

        public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng)
        {
            this.spawnCard = spawnCard; this.placementRule = placementRule; this.rng = rng;
        }
    }

    // Places spawn cards: directly, or on the stage's nodes (free ones, of the card's flags and hull).
    public class DirectorCore : MonoBehaviour
    {
        public enum MonsterSpawnDistance { Standard, Close, Far }

        public static DirectorCore instance { get; private set; }
        readonly HashSet<(NodeGraph, int)> occupied = new HashSet<(NodeGraph, int)>();

        void OnEnable() { if (!instance) instance = this; }
        void OnDisable() { if (instance == this) instance = null; }

        public bool CheckNodeOccupied(NodeGraph graph, NodeGraph.NodeIndex node) => occupied.Contains((graph, node.nodeIndex));
        public void AddOccupiedNode(NodeGraph graph, NodeGraph.NodeIndex node) { if (graph) occupied.Add((graph, node.nodeIndex)); }

        static HullMask MaskOf(HullClassification hull) => (HullMask)(1 << (int)hull);

        List<NodeGraph.NodeIndex> Candidates(NodeGraph graph, SpawnCard card)
        {
            return graph.GetActiveNodesForHullMask(MaskOf(card.hullSize)).Where(n =>
            {
                var flags = graph.GetNodeFlags(n);
                return (flags & card.requiredFlags) == card.requiredFlags && (flags & card.forbiddenFlags) == 0 && !CheckNodeOccupied(graph, n);
            }).ToList();
        }

        // The spawned object, or null when there is no room (or no such placement).
        public GameObject TrySpawnObject(DirectorSpawnRequest request)
        {
            var card = request?.spawnCard;
            var rule = request?.placementRule;
            if (!card || rule == null) return null;
            var rng = request.rng ?? new Xoroshiro128Plus(0);
            var graph = SceneInfo.instance ? SceneInfo.instance.GetNodeGraph(card.nodeGraphType) : null;
            Vector3 at;
            NodeGraph.NodeIndex node = NodeGraph.NodeIndex.invalid;

            switch (rule.placementMode)
            {
                case DirectorPlacementRule.PlacementMode.Direct:
                    at = rule.targetPosition;
                    break;
                case DirectorPlacementRule.PlacementMode.Approximate:
                case DirectorPlacementRule.PlacementMode.ApproximateSimple:
                case DirectorPlacementRule.PlacementMode.NearestNode:
                default:
                {
                    // A mode this build doesn't name (e.g. 6) places at the nearest free node, as NearestNode.
                    bool nearest = rule.placementMode != DirectorPlacementRule.PlacementMode.Approximate && rule.placementMode != DirectorPlacementRule.PlacementMode.ApproximateSimple;
                    var target = rule.targetPosition;
                    if (graph)
                    {
                        var nodes = Candidates(graph, card).Select(n => (n, p: graph.GetNodePosition(n, out var v) ? v : target)).ToList();
                        if (!nearest)
                            nodes = nodes.Where(x => { float d = Vector3.Distance(x.p, target); return d >= rule.minDistance && d <= Mathf.Max(rule.minDistance, rule.maxDistance); }).ToList();
                        if (nodes.Count == 0) return null;
                        var pick = nearest
                            ? nodes.OrderBy(x => (x.p - target).sqrMagnitude).First() : nodes[rng.RangeInt(0, nodes.Count)];
                        node = pick.n; at = pick.p;
                    }
                    else
                    {
                        // No nodes: a random spot on the ground in the ring around the target.
                        float angle = rng.RangeFloat(0f, 360f), distance = rng.RangeFloat(rule.minDistance, Mathf.Max(rule.minDistance, rule.maxDistance));
                        at = target + Quaternion.Euler(0f, angle, 0f) * Vector3.forward * distance;
                        if (Physics.Raycast(at + Vector3.up * 20f, Vector3.down, out RaycastHit hit, 60f, LayerIndex.world.mask)) at = hit.point;
                    }
                    break;
                }
                case DirectorPlacementRule.PlacementMode.Random:
                {
                    if (!graph) return null;
                    var nodes = Candidates(graph, card);
                    if (nodes.Count == 0) return null;
                    node = nodes[rng.RangeInt(0, nodes.Count)];
                    graph.GetNodePosition(node, out at);
                    break;
                }
            }

            // Placed exactly: upright; on a node: turned any way about the vertical.
            var rotation = rule.placementMode == DirectorPlacementRule.PlacementMode.Direct ? Quaternion.identity : Quaternion.Euler(0f, rng.RangeFloat(0f, 360f), 0f);
            var result = card.DoSpawn(at, rotation, request);
            if (!result.success) return null;
            if (card.occupyPosition && graph && node.nodeIndex >= 0) AddOccupiedNode(graph, node);
            request.onSpawnedServer?.Invoke(result);
            return result.spawnedInstance;
        }
    }

    // Populates the stage on the server at its start: the teleporter, interactables, the first monsters; then onPostPopulateSceneServer.
    public class SceneDirector : MonoBehaviour
    {
        public static event Action<SceneDirector> onPrePopulateSceneServer, onPostPopulateSceneServer;

        public SpawnCard teleporterSpawnCard;
        public float expRewardCoefficient = 0.06666f, eliteBias = 2f, spawnDistanceMultiplier = 1f;
        public int interactableCredit, monsterCredit;
        public bool populated { get; private set; }

        void Start()
        {
            if (!NetworkServer.active || !Run.instance) return;
            PopulateScene();
        }

        public void PopulateScene()
        {
            if (populated) return;
            populated = true;
            var rng = new Xoroshiro128Plus(Run.instance.stageRng.nextUlong);
            var stage = ClassicStageInfo.instance;
            if (stage)
            {
                int players = Mathf.Max(1, Run.instance.participatingPlayerCount);
                interactableCredit = (int)(stage.sceneDirectorInteractibleCredits * (0.5f + 0.5f * players));
                if (stage.bonusInteractibleCreditObjects != null)
                    foreach (var bonus in stage.bonusInteractibleCreditObjects) if (bonus.objectThatGrantsPointsIfEnabled && bonus.objectThatGrantsPointsIfEnabled.activeSelf) interactableCredit += bonus.points;
                monsterCredit = (int)(stage.sceneDirectorMonsterCredits * Run.instance.difficultyCoefficient);
            }
            onPrePopulateSceneServer?.Invoke(this);

            var core = DirectorCore.instance;
            if (core && teleporterSpawnCard)
                core.TrySpawnObject(new DirectorSpawnRequest(teleporterSpawnCard, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Random }, rng));

            if (core && stage && stage.interactableCategories)
            {
                var deck = stage.interactableCategories.GenerateDirectorCardWeightedSelection();
                for (int tries = 0; interactableCredit > 0 && deck.Count > 0 && tries < 100; tries++)
                {
                    var card = deck.Evaluate(rng.nextNormalizedFloat);
                    if (card.cost > interactableCredit) { if (deck.Count > 0 && Enumerable.Range(0, deck.Count).All(i => deck.GetChoice(i).value.cost > interactableCredit)) break; continue; }
                    if (core.TrySpawnObject(new DirectorSpawnRequest(card.spawnCard, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Random }, rng)))
                        interactableCredit -= Mathf.Max(1, card.cost);
                }
            }

            var combat = GetComponent<CombatDirector>();
            if (combat && monsterCredit > 0)
            {
                combat.monsterCredit += monsterCredit;
                combat.SpendAllCreditsOnMapSpawns(TeleporterInteraction.instance ? TeleporterInteraction.instance.transform : null);
                monsterCredit = 0;
            }
            onPostPopulateSceneServer?.Invoke(this);
        }
    }

    // Spends credit (earned in waves over time) on monsters from the stage's deck.
    public class CombatDirector : MonoBehaviour
    {
        static readonly List<CombatDirector> instances = new List<CombatDirector>();
        public static List<CombatDirector> instancesList => instances;

        public string customName;
        public float monsterCredit, creditMultiplier = 1f, expRewardCoefficient = 0.2f, goldRewardCoefficient = 1f, eliteBias = 1f;
        public float minRerollSpawnInterval = 4.5f, maxRerollSpawnInterval = 9f;
        public RangeFloat[] moneyWaveIntervals = { new RangeFloat { min = 1f, max = 1f } };
        public float totalCreditsSpent { get; private set; }
        public TeamIndex teamIndex = TeamIndex.Monster;
        public WeightedSelection<DirectorCard> monsterCards;
        Xoroshiro128Plus rng;
        float waveTimer, spawnTimer;

        // Listed while it exists, switched off or not.
        void Awake() => instances.Add(this);
        void OnDestroy() => instances.Remove(this);

        Xoroshiro128Plus Rng => rng ?? (rng = new Xoroshiro128Plus(Run.instance ? Run.instance.stageRng.nextUlong : 0));

        WeightedSelection<DirectorCard> Deck()
        {
            if (monsterCards == null && ClassicStageInfo.instance) monsterCards = ClassicStageInfo.instance.monsterSelection;
            return monsterCards;
        }

        // One monster from the deck: spawned (at a node, near the target if given) and paid for; false when none could be.
        bool TrySpend(Transform target)
        {
            var deck = Deck();
            var core = DirectorCore.instance;
            if (deck == null || deck.Count == 0 || !core) return false;
            var affordable = Enumerable.Range(0, deck.Count).Select(deck.GetChoice).Where(c => c.value != null && c.value.IsAvailable() && c.value.cost <= monsterCredit && c.weight > 0f).ToList();
            if (affordable.Count == 0) return false;
            var pick = new WeightedSelection<DirectorCard>();
            foreach (var c in affordable) pick.AddChoice(c);
            var card = pick.Evaluate(Rng.nextNormalizedFloat);
            var rule = target
                ? new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Approximate, spawnOnTarget = target, minDistance = 10f, maxDistance = 60f }
                : new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Random };
            var spawned = core.TrySpawnObject(new DirectorSpawnRequest(card.spawnCard, rule, Rng) { teamIndexOverride = teamIndex, ignoreTeamMemberLimit = true });
            if (!spawned) return false;
            var master = spawned.GetComponent<CharacterMaster>();
            if (master) master.money = (uint)Mathf.Max(0f, card.cost * goldRewardCoefficient * (Run.instance ? Run.instance.difficultyCoefficient : 1f));
            monsterCredit -= card.cost;
            totalCreditsSpent += card.cost;
            return true;
        }

        public void SpendAllCreditsOnMapSpawns(Transform mapSpawnTarget)
        {
            int failures = 0;
            while (monsterCredit > 0f && failures < 10)
            {
                if (TrySpend(mapSpawnTarget)) failures = 0;
                else if (!(Deck()?.Count > 0) || Enumerable.Range(0, Deck().Count).All(i => Deck().GetChoice(i).value.cost > monsterCredit)) break;
                else failures++;
            }
        }

        void FixedUpdate()
        {
            if (!NetworkServer.active || !Run.instance) return;
            float dt = Time.fixedDeltaTime;
            waveTimer -= dt;
            if (waveTimer <= 0f)
            {
                var interval = moneyWaveIntervals != null && moneyWaveIntervals.Length > 0 ? moneyWaveIntervals[0].RandomValue(Rng) : 1f;
                waveTimer = Mathf.Max(0.1f, interval);
                monsterCredit += creditMultiplier * (1f + 0.4f * Run.instance.compensatedDifficultyCoefficient) * 0.75f * waveTimer;
            }
            spawnTimer -= dt;
            if (spawnTimer > 0f) return;
            spawnTimer = Rng.RangeFloat(minRerollSpawnInterval, maxRerollSpawnInterval);
            var players = PlayerCharacterMasterController.instances.Where(p => p && p.master && p.master.GetBody()).ToList();
            var target = players.Count > 0 ? players[Rng.RangeInt(0, players.Count)].master.GetBody().transform : null;
            TrySpend(target);
        }
    }
}
