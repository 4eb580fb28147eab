/*
 * Places the valley's chests and sizes the monsters' money to match. Which chest set is used
 * depends on the seal stage's place in its loop, clamped to the third or fourth stage, and the
 * fourth stage adds legendary chests. GoldForChests prices that same set, and PayFor rescales the
 * monsters' money to that price times Pay. Spawn runs only on the server. It first marks ground
 * nodes near the pillar, the walls and the statues as occupied, then places copies of the set at
 * random, then adds the legendaries in a row. Pool lazily builds a director pool that holds only
 * chest cards. The fv_testeco command sets multipliers that both the chest count and the monsters'
 * purse read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;

namespace DravaRio.FinalValley
{
    // The valley's chests: copies of the chest set for the seal stage's place in its loop, and the monsters' money scaled so that killing them pays for those chests.
    // Sized per player: the set once per player (times testChests), and three batches of monsters per player (times testMonsters).
    internal static class ValleyChests
    {
        // What the monsters carry over the chests' price.
        internal const float Pay = 1.1f;
        /// <summary>
        /// Credits per batch before difficulty scaling; StartCreditsLate applies from the fourth
        /// stage of the loop on.
        /// </summary>
        private const float StartCredits = 100f;
        private const float StartCreditsLate = 230f;
        private const int BatchesPerPlayer = 3;

        /// <summary>
        /// Row 0 is the third stage of the loop and row 1 the fourth. A repeated address means that
        /// chest is placed twice per player. A new array is built on every access.
        /// </summary>
        private static string[][] Ladder => new[]
        {
            new[] { GameAssetPathsBetter.RoR2_Base_Chest1.iscChest1_asset, GameAssetPathsBetter.RoR2_Base_Chest2.iscChest2_asset, GameAssetPathsBetter.RoR2_Base_Chest2.iscChest2_asset, GameAssetPathsBetter.RoR2_Base_TripleShopLarge.iscTripleShopLarge_asset },
            new[] { GameAssetPathsBetter.RoR2_Base_Chest2.iscChest2_asset, GameAssetPathsBetter.RoR2_Base_Chest2.iscChest2_asset, GameAssetPathsBetter.RoR2_Base_TripleShopLarge.iscTripleShopLarge_asset },
        };
        /// <summary>
        /// Seal stage orders below 3 read as 3 and above 4 read as 4, so SetForNow only ever
        /// indexes rows 0 and 1.
        /// </summary>
        private static int Order => Mathf.Clamp(ValleyMonsters.SealStageOrder, 3, 4);
        /// <summary>
        /// Uses the unclamped order, so legendaries appear only when it is exactly 4.
        /// </summary>
        private static bool Legendaries => ValleyMonsters.SealStageOrder == 4;
        // Rescales the monsters' money so that together they carry the chests' price.
        internal static long PayFor(IList<CharacterMaster> monsters)
        {
            // The Unity bool check skips destroyed or null masters, and summing as long keeps many
            // uint purses from overflowing.
            long credits = monsters.Where(m => m).Sum(m => (long)m.money);
            var gold = GoldForChests();
            // With no money to scale or no price to reach, the purses are left as they are.
            if (credits <= 0L || gold <= 0f)
                return credits;
            var ratio = gold / credits;
            var total = 0L;
            foreach (var master in monsters)
                if (master)
                {
                    // Example: purses total 500 and the price is 1100, so the ratio is 2.2 and a
                    // 40-money monster gets 88. Every live monster keeps at least 1.
                    master.money = (uint)Mathf.Max(1, Mathf.RoundToInt(master.money * ratio));
                    total += master.money;
                }
            // The total is summed after rounding, so it can differ slightly from the price.
            return total;
        }

        // The chests' difficulty-scaled price, times the players, Pay and the bump for the higher difficulties.
        internal static float GoldForChests()
        {
            var run = Run.instance;
            if (!(bool)run)
                return 0f;
            var gold = 0f;
            foreach (var address in SetForNow())
                gold += run.GetDifficultyScaledCost(BaseCost(Card(address)));
            gold *= testChests;
            if (Legendaries)
                gold += run.GetDifficultyScaledCost(BaseCost(Card(GameAssetPathsBetter.RoR2_Base_GoldChest.iscGoldChest_asset)));
            // A selected difficulty index of 8 or more raises the total by a quarter.
            var honourMode = (int)run.selectedDifficulty >= 8 ? 1.25f : 1f;
            // Example: a scaled set costing S, with 2 players on a lower difficulty, gives S × 2 ×
            // 1.1. Legendaries are added before the player multiply, matching the one per player
            // that PlaceLegendaries spawns.
            return gold * Mathf.Max(1, run.participatingPlayerCount) * Pay * honourMode;
        }

        // The credits per batch: more at the fourth stage of the loop, scaled by the run's difficulty.
        internal static float BatchCredits()
        {
            var run = Run.instance;
            if (!(bool)run)
                return 0f;
            // Example: with a difficulty coefficient of 2, a batch gets 200 credits, or 460 at the
            // fourth stage.
            return (Order >= 4 ? StartCreditsLate : StartCredits) * run.difficultyCoefficient;
        }

        // The batches the monsters set out with: three per player.
        internal static int Batches => Mathf.RoundToInt(BatchesPerPlayer * Mathf.Max(1, Run.instance ? Run.instance.participatingPlayerCount : 1) * testMonsters);

        // The chest's base price as its spawn card says: its money cost, or the multishop's base cost.
        private static int BaseCost(InteractableSpawnCard card)
        {
            // A missing card or prefab prices at 0, so it adds nothing to GoldForChests.
            var prefab = (bool)card ? card.prefab : null;
            if (!(bool)prefab)
                return 0;
            var interaction = prefab.GetComponent<PurchaseInteraction>();
            if ((bool)interaction && interaction.costType == global::RoR2.CostTypeIndex.Money)
                return interaction.cost;
            // Reached when there is no PurchaseInteraction or its cost is not money; the
            // multishop's baseCost is used, otherwise 0.
            var shop = prefab.GetComponent<MultiShopController>();
            return shop ? shop.baseCost : 0;
        }

        // The chest set for the seal stage's place in its loop.
        private static string[] SetForNow() => Ladder[Order - 3];

        // Dev aid: more or fewer chests, and a bigger or smaller purse (chests x, monsters x); 1 and 1 is the default.
        internal static float testChests = 1f, testMonsters = 1f;

        /// <summary>
        /// Runs on the server, because the spawning and the purses are server-side.
        /// </summary>
        [ConCommand(commandName = "fv_testeco", flags = ConVarFlags.ExecuteOnServer, helpText = "Final Valley dev: fv_testeco <chests x> <monsters x> = the next valley's chests per player and monster credits times these (1 1: as the game has them)")]
        private static void CCTestEco(ConCommandArgs args)
        {
            // A missing argument resets that multiplier to 1, and negatives clamp to 0, where 0
            // chests means Spawn places no sets.
            testChests = args.Count > 0 ? Mathf.Max(0f, args.GetArgFloat(0)) : 1f;
            testMonsters = args.Count > 1 ? Mathf.Max(0f, args.GetArgFloat(1)) : 1f;
            Debug.Log($"[FinalValley] test economy: chests x{testChests}, monsters x{testMonsters}");
        }

        // Where the legendary chests stand, and the clearances kept from the pillar, the walls and the statues.
        private static readonly Vector3 LegendarySpot = new Vector3(0f, -129.69f, -199f);
        private const float LegendaryGap = 7f;
        /// <summary>
        /// PillarUnder and PillarOver bound a height band around the pillar's y. StatueFloor is the
        /// height above which the statue clearance applies.
        /// </summary>
        private const float PillarClear = 45f, PillarUnder = 12f, PillarOver = 30f, WallClear = 18f, StatueClear = 60f, StatueFloor = -20f;

        /// <summary>
        /// Cached result of Build, or the fallback pool; null until Pool is first read.
        /// </summary>
        private static DccsPool pool;

        // The interactable pool holding only the chest cards; Titanic Plains' own if building it fails.
        internal static DccsPool Pool
        {
            get
            {
                // Unity's null check, so a destroyed pool is rebuilt as well.
                if (!pool)
                    try { pool = Build(); }
                    catch (Exception error)
                    {
                        Log.Error("the Final Valley's chests failed, Titanic Plains' interactables instead: " + error);
                        // The fallback is cached too, so a failed Build is not retried.
                        pool = Addressables.LoadAssetAsync<DccsPool>(GameAssetPathsBetter.RoR2_Base_golemplains.dpGolemplainsInteractables_asset).WaitForCompletion();
                    }
                return pool;
            }
        }

        // The chest card at an address, loaded once and kept.
        private static InteractableSpawnCard Card(string address)
        {
            // A cached null fails the check, so a missing card is reloaded and logged on every
            // call.
            if (cards.TryGetValue(address, out var card) && card)
                return card;
            card = Addressables.LoadAssetAsync<InteractableSpawnCard>(address).WaitForCompletion();
            if (!card)
                Log.Error("no chest card at " + address);
            cards[address] = card;
            return card;
        }

        // The chest set once per player at random spots, and the legendary chests on top; server only.
        internal static void Spawn()
        {
            // Spawning needs the server, a run, the director and the scene's ground graph.
            if (!NetworkServer.active || !Run.instance || !DirectorCore.instance || !SceneInfo.instance || SceneInfo.instance.groundNodes == null)
                return;
            var players = Mathf.Max(1, Run.instance.participatingPlayerCount);
            // Must run before any placement so that random spots skip the forbidden nodes. The
            // count only includes nodes newly marked here.
            var kept = KeepOffThePillar(SceneInfo.instance.groundNodes);
            // Each seeding draws from stageRng and so advances it.
            var rng = new Xoroshiro128Plus(Run.instance.stageRng.nextUlong);
            var made = new List<string>();
            var set = SetForNow();
            // Example: 2 players with testChests 1.5 give 3 passes over the set.
            for (var per = Mathf.RoundToInt(players * testChests); per-- > 0;)
                foreach (var address in set)
                {
                    var card = Card(address);
                    if (!card)
                        continue;
                    // Random placement picks a free node; a null result means no room was left.
                    var spot = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(card, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Random }, rng));
                    var shop = spot ? spot.GetComponent<PurchaseInteraction>() : null;
                    if (shop && shop.costType == global::RoR2.CostTypeIndex.Money)
                        shop.Networkcost = Run.instance.GetDifficultyScaledCost(shop.cost);
                    // Log entries record the position and cost, or "(no room)" when placement
                    // failed.
                    made.Add(spot ? card.name + " at " + spot.transform.position.ToString("0") + (shop ? " for " + shop.cost : "") : card.name + " (no room)");
                }
            if (Legendaries)
                PlaceLegendaries(players, made);
            Log.Info($"the valley's chests after stage {Run.instance.stageClearCount + 1} ({Order}th of its loop), {players} player(s) ({kept} pillar nodes kept clear): {string.Join(", ", made)}");
        }

        // One legendary chest per player, in a row at the legendary spot.
        private static void PlaceLegendaries(int players, List<string> made)
        {
            var chest = Card(GameAssetPathsBetter.RoR2_Base_GoldChest.iscGoldChest_asset);
            if (!chest)
                return;
            // A separate generator, again seeded from stageRng.
            var rng = new Xoroshiro128Plus(Run.instance.stageRng.nextUlong);
            for (var i = 0; i < players; i++)
            {
                // Centres the row on LegendarySpot along x. With 3 players the offsets are -7, 0
                // and 7; with 2 they are -3.5 and 3.5.
                var at = LegendarySpot + Vector3.right * ((i - (players - 1) * 0.5f) * LegendaryGap);
                var spawned = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(chest, new DirectorPlacementRule { placementMode = (DirectorPlacementRule.PlacementMode)6, position = at }, rng));
                var shop = spawned ? spawned.GetComponent<PurchaseInteraction>() : null;
                if (shop && shop.costType == global::RoR2.CostTypeIndex.Money)
                    shop.Networkcost = Run.instance.GetDifficultyScaledCost(shop.cost);
                made.Add(spawned ? "legendary at " + spawned.transform.position.ToString("0") + (shop ? " for " + shop.cost : "") : "legendary (no room)");
            }
        }

        // A node the chests do not get: around the pillar at its height, near the ring's walls, or close to a statue's head.
        private static bool Forbidden(Vector3 at)
        {
            // Distances to the pillar and to the statue heads are measured horizontally only.
            var around = at - ValleyArena.Pillar;
            around.y = 0f;
            // Example: a node 30 units out and 5 above the pillar's height is forbidden, while one
            // 50 out is not.
            if (at.y >= ValleyArena.Pillar.y - PillarUnder && at.y <= ValleyArena.Pillar.y + PillarOver && around.magnitude <= PillarClear)
                return true;
            var min = ValleyNodes.RegionMin;
            var max = ValleyNodes.RegionMax;
            // Any node within WallClear of the region's x or z bounds counts as near the walls.
            if (at.x < min.x + WallClear || at.x > max.x - WallClear || at.z < min.z + WallClear || at.z > max.z - WallClear)
                return true;
            // Nodes at or below StatueFloor skip the statue test whatever their distance.
            if (at.y > StatueFloor)
            {
                foreach (var head in new[] { ValleyArena.HashiramaHead, ValleyArena.MadaraHead })
                {
                    var from = at - head;
                    from.y = 0f;
                    if (from.magnitude <= StatueClear)
                        return true;
                }
            }
            return false;
        }

        // Marks the forbidden ground nodes occupied so that nothing spawns there.
        private static int KeepOffThePillar(global::RoR2.Navigation.NodeGraph graph)
        {
            var kept = 0;
            // Only nodes active for the human hull are checked, and nodes already occupied are
            // left alone.
            foreach (var index in graph.GetActiveNodesForHullMask(global::RoR2.HullMask.Human))
                if (graph.GetNodePosition(index, out var at) && Forbidden(at) && !DirectorCore.instance.CheckNodeOccupied(graph, index))
                {
                    DirectorCore.instance.AddOccupiedNode(graph, index);
                    kept++;
                }
            return kept;
        }

        /// <summary>
        /// Spawn card names to keep when building the pool.
        /// </summary>
        private static readonly HashSet<string> wanted = new HashSet<string> { "iscChest1", "iscChest2", "iscCategoryChestDamage", "iscCategoryChestHealing", "iscCategoryChestUtility" };
        private static readonly Dictionary<string, InteractableSpawnCard> cards = new Dictionary<string, InteractableSpawnCard>();
        /// <summary>
        /// Used to make a shallow copy of each DirectorCard; the spawn card it points to stays
        /// shared.
        /// </summary>
        private static readonly System.Reflection.MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);

        // The standard pool's chest cards lifted out (copies, so the plains keep their own), drawn together as one category.
        private static DccsPool Build()
        {
            // This local dictionary is keyed by spawn card name and is separate from the static
            // card cache.
            var standard = Addressables.LoadAssetAsync<DccsPool>(GameAssetPathsBetter.RoR2_Base_golemplains.dpGolemplainsInteractables_asset).WaitForCompletion();
            var cards = new Dictionary<string, DirectorCard>();
            // Flattens every category's three entry lists, treating null lists as empty and
            // skipping null selections.
            foreach (var category in standard.poolCategories)
                foreach (var selection in (category.alwaysIncluded ?? new DccsPool.PoolEntry[0]).Select(e => e.dccs).Concat((category.includedIfConditionsMet ?? new DccsPool.ConditionalPoolEntry[0]).Select(e => e.dccs)).Concat((category.includedIfNoConditionsMet ?? new DccsPool.PoolEntry[0]).Select(e => e.dccs)).Where(s => s))
                    foreach (var sub in selection.categories)
                    foreach (var card in sub.cards ?? new DirectorCard[0])
                    {
                        var spawn = card?.GetSpawnCard();
                        // The first card found for a name wins, so duplicates across categories
                        // are dropped.
                        if (spawn && wanted.Contains(spawn.name) && !cards.ContainsKey(spawn.name))
                            cards[spawn.name] = (DirectorCard)clone.Invoke(card, null);
                    }
            var selectionHolder = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            selectionHolder.name = "dccsFinalValleyInteractables";
            // Keeps Unity's unused-asset unloading from destroying these objects created at
            // runtime.
            selectionHolder.hideFlags = HideFlags.DontUnloadUnusedAsset;
            // A single category with weight 1, so every draw picks among the chest cards alone.
            selectionHolder.categories = new[] { new DirectorCardCategorySelection.Category { name = "Chests", selectionWeight = 1f, cards = cards.Values.ToArray() } };
            var poolHolder = ScriptableObject.CreateInstance<DccsPool>();
            poolHolder.name = "dpFinalValleyInteractables";
            poolHolder.hideFlags = HideFlags.DontUnloadUnusedAsset;
            poolHolder.poolCategories = new[]
            {
                new DccsPool.Category { name = "Standard", categoryWeight = 1f, alwaysIncluded = new[] { new DccsPool.PoolEntry { dccs = selectionHolder, weight = 1f } }, includedIfConditionsMet = Array.Empty<DccsPool.ConditionalPoolEntry>(), includedIfNoConditionsMet = Array.Empty<DccsPool.PoolEntry>() },
            };
            return poolHolder;
        }
    }
}
