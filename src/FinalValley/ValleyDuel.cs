/*
 * Runs a boss duel in the valley. Answering the seal, or the fv_duel command, reaches Begin, which
 * clears the monsters, stops the combat directors and spawns a networked BossGroup object carrying
 * ValleyDuelController. That controller summons the rival after ArriveDelay seconds, records which
 * reward table the fallen body carried, and on defeat spawns the reward, revives dead players and
 * opens the exit. ValleyDuelSeal.instance and ValleyDuelController.instance are static and shared,
 * so the objective, the music hook and Begin's guard can see whether the seal is still open and
 * whether a duel exists. Console commands print the run's state for debugging.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace DravaRio.FinalValley
{
    internal static class ValleyDuel
    {
        /// <summary>
        /// Seconds between the duel object spawning and the rival being summoned; Arrive waits this
        /// long.
        /// </summary>
        internal const float ArriveDelay = 3f;
        private static GameObject duelPrefab;
        private static GameObject smoke;
        private static GameObject sealEffect;
        // the rival's drop table
        internal static BasicPickupDropTable bossItems;
        /// <summary>
        /// Applied to the prefab's BossGroup; Begin sets the spawned copy's chance to 1 again
        /// anyway.
        /// </summary>
        private const float rivalItemChance = 1f;
        // "fv_rival <master-name>" replaces the rival (debugging):
        private static string standIn;

        /// <summary>
        /// Must run once before any duel: Begin returns early while duelPrefab is null, and the two
        /// hooks registered here are never removed.
        /// </summary>
        internal static void Init()
        {
            bossItems = ScriptableObject.CreateInstance<BasicPickupDropTable>();
            bossItems.name = "dtFinalValleyRival";
            // Keeps the runtime-created table from being unloaded as unused, since no scene object
            // references it.
            bossItems.hideFlags = HideFlags.DontUnloadUnusedAsset;
            // With every weight but the boss tier set to zero, the table only yields boss-tier
            // items.
            bossItems.tier1Weight = 0f;
            bossItems.tier2Weight = 0f;
            bossItems.tier3Weight = 0f;
            bossItems.bossWeight = 1f;
            duelPrefab = DuelPrefab();
            ValleyReward.Init();
            // the smoke the cleared monsters vanish in; without it they just vanish
            var smokeKey = ValleyMonsters.Key("Bandit2SmokeBomb_prefab");
            // A null key skips the load, and the null smoke is then checked before every use in
            // Clear.
            smoke = smokeKey != null ? Addressables.LoadAssetAsync<GameObject>(smokeKey).WaitForCompletion() : null;
            if (!smoke) Log.Warning("no smoke effect: the monsters just vanish");
            sealEffect = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ShrineUseEffect");
            MusicController.pickTrackHook += BossMusic;
            ObjectivePanelController.collectObjectiveSources += Objective;
        }

        // the seal's objective, while it's unanswered
        private static void Objective(CharacterMaster master, List<ObjectivePanelController.ObjectiveSourceDescriptor> output)
        {
            var seal = ValleyDuelSeal.instance;
            // The entry goes away on its own once the seal's purchase is made unavailable, because
            // this is evaluated again on each collection.
            if (seal && seal.Available)
                output.Add(new (){ source = seal, master = master, objectiveType = typeof(SealObjective) });
        }

        // The duel as a BossGroup:
        private static GameObject DuelPrefab()
        {
            // The holder starts inactive, so the child's components, including
            // ValleyDuelController, never Awake while the template is being built.
            var holder = new GameObject("FinalValleyDuelHolder");
            holder.SetActive(false);
            var duel = new GameObject("FinalValleyDuel");
            duel.transform.SetParent(holder.transform, false);
            duel.AddComponent<NetworkIdentity>();
            duel.AddComponent<CombatSquad>();
            var group = duel.AddComponent<BossGroup>();
            group.dropTable = bossItems;
            group.bossDropChance = rivalItemChance;
            group.scaleRewardsByPlayerCount = true;
            group.shouldDisplayHealthBarOnHud = true;
            group.shouldCreateObjectiveEntry = true;
            var drop = new GameObject("Drop");
            drop.transform.SetParent(duel.transform, false);
            // Drop point 3 m above the duel object's origin, which Begin places at RivalLanding.
            drop.transform.localPosition = Vector3.up * 3f;
            group.dropPosition = drop.transform;
            duel.AddComponent<ValleyDuelController>();
            // Cloned and registered as a network prefab, so NetworkServer.Spawn in Begin can
            // replicate it; the inactive holder is no longer needed after that.
            var result = PrefabAPI.InstantiateClone(duel, "FinalValleyDuel", true);
            Object.Destroy(holder);
            return result;
        }

        // the Prelude: the seal waits in the arena from the start
        internal static void Prelude()
        {
            // Server-only; clients get the seal through networking. The seed comes from the stage
            // RNG, so the same stage seed places the same seal.
            if (!NetworkServer.active || !Run.instance) return;
            ValleySeal.Spawn(ValleySeal.ValleyMark, new (){ placementMode = DirectorPlacementRule.PlacementMode.Direct, position = ValleyArena.DuelSeal },
                             new (Run.instance.stageRng.nextUlong), true);
        }

        internal static void Begin(ValleySeal.Mark mark, Vector3 at)
        {
            // Guarded so a second seal use, or fv_duel after the seal, cannot start a second duel
            // while a controller instance exists.
            if (!NetworkServer.active || ValleyDuelController.instance || !duelPrefab) return;
            if (sealEffect) EffectManager.SpawnEffect(sealEffect, new (){ origin = at, rotation = Quaternion.identity,
                                                      scale = 2f, color = ValleySeal.ColourOf(mark) }, true);
            Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "QUANENIA_FINALVALLEY_"
                                                              + (mark == ValleySeal.Mark.Sun ? "DUEL_SUN" : "DUEL_MOON") });
            // the valley's other monsters vanish, and the combat directors that keep spawning them stop
            var cleared = Clear();
            var directors = StopDirectors();
            // Rebuilt against the current run before the duel, so the boss-tier choices reflect
            // the run's current state.
            if (Run.instance) bossItems.RegenerateDropTable(Run.instance);
            var duel = Object.Instantiate(duelPrefab, ValleyArena.RivalLanding, Quaternion.identity);
            var bossGroup = duel.GetComponent<BossGroup>();
            // These overrides apply to this instance only, before it is spawned to clients.
            if (bossGroup) { bossGroup.dropTable = bossItems; bossGroup.bossDropChance = rivalItemChance; bossGroup.dropPosition = null; }
            NetworkServer.Spawn(duel);
            // Fight only starts a coroutine. The controller's Start, which subscribes to the
            // squad's defeat events, runs well before the rival joins ArriveDelay seconds later.
            duel.GetComponent<ValleyDuelController>().Fight(mark);
            Log.Info($"the duel begins ({mark}): {cleared} monsters gone, {directors} combat directors stopped");
        }

        // every master that isn't a player's, neutral or teamless goes, with a puff of smoke
        private static int Clear()
        {
            var count = 0;
            // Iterating a snapshot, because Object.Destroy on a master would otherwise change the
            // list during enumeration.
            foreach (var master in CharacterMaster.readOnlyInstancesList.ToArray())      // destroying changes the list
            {
                // Player-controlled masters are skipped whatever their team, so a player on
                // another team is never cleared.
                if (!master || master.playerCharacterMasterController) continue;
                if (master.teamIndex is TeamIndex.Player or TeamIndex.Neutral or TeamIndex.None) continue;
                var body = master.GetBody();
                if (body && smoke) EffectManager.SpawnEffect(smoke, new (){ origin = body.corePosition, rotation = Quaternion.identity,
                                                              scale = Mathf.Max(1f, body.radius) }, true);
                // The body is destroyed before the master object, so no body is left behind
                // without its master.
                master.DestroyBody();
                Object.Destroy(master.gameObject);
                count++;
            }
            return count;
        }

        // turned off rather than destroyed, with no credit left
        internal static int StopDirectors()
        {
            var directors = CombatDirector.instancesList.ToArray();
            // The returned count includes directors that were already disabled, so the log reports
            // every director, not only the ones newly stopped.
            foreach (var director in directors)
            {
                // Credit is zeroed as well as disabling the director, so turning one back on does
                // not release a backlog of spawns.
                director.monsterCredit = 0f;
                director.enabled = false;
            }
            return directors.Length;
        }

        // the master that answers a seal (fv_rival stands in for it)
        internal static GameObject RivalFor(ValleySeal.Mark mark)
        {
            if (!string.IsNullOrEmpty(standIn))
            {
                var override_ = MasterCatalog.FindMasterPrefab(standIn);
                if (override_) return override_;
                Log.Warning($"no master {standIn} (fv_rival)");
            }
            // A fresh generator is seeded from the stage RNG when a run exists, otherwise null is
            // passed. A null pick returns null, which Arrive treats as no rival.
            var pick = AllavoRivals.Pick(mark == ValleySeal.Mark.Sun, Run.instance ? new Xoroshiro128Plus(Run.instance.stageRng.nextUlong) : null);
            if (pick != null) Log.Info($"the {mark}'s rival: {pick.pair} (tier {pick.tier}, {pick.masterPrefab.name})");
            return pick?.masterPrefab;
        }

        // the valley's boss track while the rival fights
        private static void BossMusic(MusicController controller, ref MusicTrackDef track)
        {
            // Fighting is false before the rival is added and after it dies, so the boss track
            // only plays during the actual fight and only when the scene defines one.
            var duel = ValleyDuelController.instance;
            if (duel && duel.Fighting && ValleyContent.sceneDef && ValleyContent.sceneDef.bossTrack)
                track = ValleyContent.sceneDef.bossTrack;
        }

        // "fv_rival <name>" sends in that master as the rival, "none" the usual rivals again:
        [ConCommand(commandName = "fv_rival", flags = ConVarFlags.ExecuteOnServer,
                    helpText = "Final Valley dev: fv_rival <master name> = that master answers the pillar's seal instead of the mods' rivals (in two phases too); fv_rival none = the rivals again")]
        static void CCRival(ConCommandArgs args)
        {
            standIn = args.Count > 0 && args[0] != "none" ? args[0] : null;
            Debug.Log($"[FinalValley] rival: {standIn ?? "none"}{(standIn != null && !MasterCatalog.FindMasterPrefab(standIn) ? " (NO such master)" : "")}");
        }

        // what's lying round the stage, and the drops still flying
        [ConCommand(commandName = "fv_pickups", flags = ConVarFlags.None,
                    helpText = "Final Valley dev: fv_pickups = every pickup lying about (what it is, where), and the drops still flying")]
        static void CCPickups(ConCommandArgs args)
        {
            // The command runs locally (no server flag), so it reports the objects this instance
            // can see. The distance is measured to RivalLanding, the duel's centre.
            var pickups = Object.FindObjectsOfType<GenericPickupController>();
            Debug.Log($"[FinalValley] pickups: {pickups.Length}, drops flying: {Object.FindObjectsOfType<PickupDropletController>().Length}");
            foreach (var pickup in pickups)
            {
                var def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
                var at = pickup.transform.position;
                Debug.Log($"[FinalValley]   {(def != null ? $"{def.internalName} \"{Language.GetString(def.nameToken)}\"" : "?")} at {at.ToString("0.0")}, " +
                          $"{Vector3.Distance(at, ValleyArena.RivalLanding):0} m from the pillar's middle");
            }
        }

        // the run's state: the clock, each player's gold and level, what's there to buy, the combat
        // directors and monsters, and the corpses left behind
        [ConCommand(commandName = "fv_status", flags = ConVarFlags.None,
                    helpText = "Final Valley dev: fv_status = the run's clock (stopped or not), each player's gold, what can be bought round the stage " +
                               "(price, free or not, where), the combat directors and monsters, the corpses left")]
        static void CCStatus(ConCommandArgs args)
        {
            var run = Run.instance;
            // Without a run there is nothing to report, and the later lines would dereference the
            // missing run.
            if (!run) { Debug.Log("[FinalValley] no run"); return; }
            var scene = SceneCatalog.mostRecentSceneDef;
            Debug.Log($"[FinalValley] clock {run.GetRunStopwatch():0.0} s{(run.isRunStopwatchPaused ? " (stopped)" : " (running)")}, " +
                      $"scene {(scene ? $"{scene.cachedName} {scene.sceneType}" : "?")}, stages cleared {run.stageClearCount}, " +
                      $"players {run.participatingPlayerCount}, difficulty {run.difficultyCoefficient:0.00}");
            foreach (var controller in PlayerCharacterMasterController.instances)
                if (controller && controller.master)
                    Debug.Log($"[FinalValley]   {controller.master.name}: gold {controller.master.money}, level {(controller.master.GetBody() ? controller.master.GetBody().level.ToString("0") : "-")}");
            foreach (var purchase in Object.FindObjectsOfType<PurchaseInteraction>())
                Debug.Log($"[FinalValley]   {purchase.name} \"{Language.GetString(purchase.displayNameToken)}\" {purchase.costType} {purchase.cost}{(purchase.available ? "" : " (used)")} at {purchase.transform.position.ToString("0")}");
            // Only monster-team masters with a live body object are counted, so masters waiting to
            // respawn or already cleared are left out.
            var monsters = CharacterMaster.readOnlyInstancesList.Where(m => m && m.teamIndex == TeamIndex.Monster && m.GetBody()).ToArray();
            // Gold and health are summed as long to avoid overflow. The level shown is the first
            // monster's only. Groups read like "3 X, 1 X*", where the star marks elites.
            Debug.Log($"[FinalValley]   combat directors on {CombatDirector.instancesList.Count(d => d && d.enabled)}/{CombatDirector.instancesList.Count}, monsters {monsters.Length} carrying {monsters.Sum(m => (long)m.money)} gold, " +
                      $"{monsters.Sum(m => (long)(m.GetBody().healthComponent ? m.GetBody().healthComponent.fullCombinedHealth : 0f))} health in all, level {(monsters.Length > 0 ? monsters[0].GetBody().level.ToString("0") : "-")}: " +
                      $"{string.Join(", ", monsters.GroupBy(m => m.GetBody().GetDisplayName() + (m.GetBody().isElite ? "*" : ""))
                                                   .Select(g => $"{g.Count()} {g.Key}"))}");
            // the corpses left behind:
            foreach (var corpse in Object.FindObjectsOfType<Corpse>())
                Debug.Log($"[FinalValley]   corpse {corpse.name} at {corpse.transform.position.ToString("0")}{(corpse.gameObject.activeInHierarchy ? "" : " (hidden)")}");
        }

        // "fv_duel" answers the valley's seal now (or begins the duel if there's none)
        [ConCommand(commandName = "fv_duel", flags = ConVarFlags.ExecuteOnServer,
                    helpText = "Final Valley dev: fv_duel = the pillar's seal formed now (in the valley)")]
        static void CCDuel(ConCommandArgs args)
        {
            // Compares the stage's scene against the valley's SceneDef, so the command does
            // nothing on other stages.
            if (!Stage.instance || Stage.instance.sceneDef != ValleyContent.sceneDef)
            {
                Debug.Log("[FinalValley] not in the valley");
                return;
            }
            // With a seal present, Use disables its purchase and passes its own mark and position.
            // Otherwise Begin gets the valley's default mark at the seal's arena spot.
            var seal = Object.FindObjectOfType<ValleyDuelSeal>();
            if (seal) seal.Use();
            else Begin(ValleySeal.ValleyMark, ValleyArena.DuelSeal);
        }

        // the seal's objective entry
        internal class SealObjective : ObjectivePanelController.ObjectiveTracker
        {
            public SealObjective() { baseToken = "QUANENIA_FINALVALLEY_DUEL_OBJECTIVE"; }
        }
    }

    // the seal: purchasing it begins the duel
    internal class ValleyDuelSeal : MonoBehaviour
    {
        /// <summary>
        /// Holds the most recently awakened seal, which the objective reads to decide whether to
        /// show its entry.
        /// </summary>
        internal static ValleyDuelSeal instance;
        public ValleySeal.Mark mark;       // whichever seal this is
        private PurchaseInteraction purchase;

        /// <summary>
        /// False while the PurchaseInteraction is missing or once Use has disabled it.
        /// </summary>
        internal bool Available => purchase && purchase.available;

        private void Awake()
        {
            instance = this;
            purchase = GetComponent<PurchaseInteraction>();
            // The purchaser is ignored; any purchase simply calls Use.
            if (purchase) purchase.onPurchase.AddListener(activator => Use());
        }

        private void OnDestroy()
        {
            // Clears the instance only if it still points here, so destroying an older seal cannot
            // erase a newer one's reference.
            if (instance == this) instance = null;
        }

        internal void Use()
        {
            // Only the server disables the purchase and starts the duel; a client call has no
            // effect.
            if (!NetworkServer.active) return;
            var p = GetComponent<PurchaseInteraction>();
            if (p) p.SetAvailable(false);
            ValleyDuel.Begin(mark, transform.position);
        }
    }

    // the duel: brings in the rival, and on its defeat hands out the reward and opens the exit
    internal class ValleyDuelController : MonoBehaviour
    {
        /// <summary>
        /// Set on Awake and cleared on destroy; Begin's guard and BossMusic read it to see whether
        /// a duel exists.
        /// </summary>
        internal static ValleyDuelController instance;
        private const float CloudsClosing = 10f;   // seconds for the overcast to close in
        private CombatSquad squad;
        private BossGroup group;
        private CharacterMaster rivalMaster;
        /// <summary>
        /// Overwritten by each defeated member, so the last one recorded wins. Won falls back to
        /// bossItems when nothing was recorded.
        /// </summary>
        private PickupDropTable rewardTable;   // whichever boss fell: its own table, else bossItems
        /// <summary>
        /// Exponent on the living player count used by MorePlayersMoreLife.
        /// </summary>
        private const float playerLifePower = 0.15f;

        /// <summary>
        /// True only while the squad has at least one member.
        /// </summary>
        internal bool Fighting => squad && squad.memberCount > 0;

        private void Awake()
        {
            instance = this;
            squad = GetComponent<CombatSquad>();
            group = GetComponent<BossGroup>();
        }

        // the rival takes the fight elsewhere in the Valley: its body and the duel (with the reward's drop point) move there
        internal void MoveTo(Vector3 at)
        {
            transform.position = at;
            var body = rivalMaster ? rivalMaster.GetBody() : null;
            if (body) body.transform.position = at + Vector3.up;
        }

        private void Start()
        {
            // The overcast runs on every instance that has this component, clients included. The
            // defeat handlers below are server-only.
            if (ValleyLook.Night) StartCoroutine(CloseClouds());
            if (NetworkServer.active && squad)
            {
                // the rival's reward, read off the body that fell:
                squad.onMemberDefeatedServer += (master, report) =>
                {
                    var body = master ? master.GetBodyObject() : null;
                    // A AllavoRivalBoss with its own table takes precedence over the body's
                    // DeathRewards boss table.
                    var rivalBoss = body ? body.GetComponent<AllavoRivalBoss>() : null;
                    var deathRewards = body ? body.GetComponent<DeathRewards>() : null;
                    if (rivalBoss && rivalBoss.rewardTable) rewardTable = rivalBoss.rewardTable;
                    else if (deathRewards && deathRewards.bossDropTable) rewardTable = deathRewards.bossDropTable;
                };
                // Won runs once the whole squad has been defeated, after the per-member handler
                // above has recorded the reward table.
                squad.onDefeatedServer += Won;
            }
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        // the overcast fades in over CloudsClosing seconds:
        private IEnumerator CloseClouds()
        {
            // Passes 0 up to just under 1 as the fraction, one step per frame; the loop never
            // reaches exactly 1, hence the final call after it.
            for (var t = 0f; t < CloudsClosing; t += Time.deltaTime)
            {
                ValleyLook.Overcast(t / CloudsClosing);
                yield return null;
            }
            ValleyLook.Overcast(1f);
        }

        // the rival arrives after ArriveDelay seconds
        internal void Fight(ValleySeal.Mark mark) => StartCoroutine(Arrive(mark));
        private IEnumerator Arrive(ValleySeal.Mark mark)
        {
            yield return new WaitForSeconds(ValleyDuel.ArriveDelay);
            var prefab = ValleyDuel.RivalFor(mark);
            CharacterMaster rival = null;
            // Summoned 1 m above the landing spot on the Monster team, ignoring the team member
            // limit, at the ambient level.
            if (prefab) rival = new MasterSummon { masterPrefab = prefab,
                        position = ValleyArena.RivalLanding + Vector3.up, rotation = Quaternion.identity,
                        teamIndexOverride = TeamIndex.Monster, ignoreTeamMemberLimit = true,
                        useAmbientLevel = true }.Perform();
            // With no rival, a chat message goes out and the exit opens 2 s later, so the stage
            // never waits on a fight that will not happen.
            if (!rival)
            {
                Log.Info($"no rival answers the {mark}'s seal{(prefab ? $" ({prefab.name} didn't spawn)" : "")}");
                Chat.SendBroadcastChat(new Chat.SimpleChatMessage
                                { baseToken = "QUANENIA_FINALVALLEY_DUEL_NOONE" });
                yield return new WaitForSeconds(2f);
                ValleyPortal.SpawnExit(ValleyArena.Exit);
                yield break;
            }
            rival.ScaleDifficultyAsBoss(2.5f, 30f, true);
            // Scaling runs before the rival joins the squad, so it carries its final stats into
            // the fight.
            MorePlayersMoreLife(rival);
            rivalMaster = rival;
            squad.AddMember(rival);
            var body = rival.GetBody();
            // A AllavoRivalBoss is added only if the body lacks one. An added one may hold no
            // reward table, in which case the defeat handler falls back to DeathRewards.
            if (body && !body.GetComponent<AllavoRivalBoss>()) body.gameObject.AddComponent<AllavoRivalBoss>();
            Log.Info($"the rival comes: {prefab.name}{(body ? $" ({body.GetDisplayName()})" : "")}");
        }

        // extra health stacks for the rival when more than one player is alive
        private static void MorePlayersMoreLife(CharacterMaster master)
        {
            if (!master || !master.inventory || !Run.instance) return;
            var players = Mathf.Max(1, Run.instance.livingPlayerCount);
            // A single living player, or none (clamped to 1), gets no extra stacks.
            if (players <= 1) return;
            var count = master.inventory.GetItemCountPermanent(RoR2Content.Items.BoostHp);
            var difficulty = 1f + count * 0.1f;
            // The target multiplier is difficulty times players to the power 0.15; the excess over
            // 1 becomes stacks at 0.1 each via CloudsClosing, which is 10. For example, 2 players
            // with 0 stacks: 1.1096 − 1 = 0.1096, ×10 ≈ 1 stack; 4 players: 1.2311 → 2 stacks; 2
            // players with 5 stacks: 1.5 × 1.1096 − 1 = 0.664 → 7, so 2 are given.
            var lives = Mathf.RoundToInt((difficulty * Mathf.Pow(players, playerLifePower) - 1f) * CloudsClosing);
            // Only the shortfall is given, and existing stacks are never removed.
            if (lives > count) master.inventory.GiveItemPermanent(RoR2Content.Items.BoostHp, lives - count);
            Log.Info($"the rival's life for {players} players: x{difficulty:0.00} -> x{1f + Mathf.Max(count, lives) * 0.1f:0.00}");
        }

        // the victory: the reward, the fallen revived, and the exit
        private void Won()
        {
            Log.Info("the rival has fallen");
            Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "QUANENIA_FINALVALLEY_DUEL_WON" });
            // The reward comes from the fallen boss's own table when one was recorded, otherwise
            // from the shared boss-tier table.
            ValleyReward.Spawn(rewardTable ? rewardTable : ValleyDuel.bossItems);
            ReviveTheFallen();
            StartCoroutine(OpenExit());
        }

        // connected players without a living body come back around the landing spot
        private static void ReviveTheFallen()
        {
            var rez = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/HippoRezEffect");
            var index = 0;
            foreach (var controller in PlayerCharacterMasterController.instances)
            {
                var master = controller ? controller.master : null;
                // Disconnected players are skipped, and so is anyone whose body is alive.
                if (!master || !controller.isConnected) continue;
                var body = master.GetBody();
                if (body && body.healthComponent && body.healthComponent.alive) continue;
                // Spots go round the landing point at 45°, 135°, 225° and 315°, each 7 m out. A
                // fifth revived player wraps back to 45°. The index only advances for players
                // actually revived.
                var toward = index * 90f + 45f;
                var spot = ValleyArena.RivalLanding + Quaternion.Euler(0, toward, 0) * Vector3.forward * 7f;
                // The ray starts 20 m above the spot and reaches 60 m down, so the revive lands on
                // world geometry within 40 m below the spot. A miss keeps the flat spot.
                if (Physics.Raycast(spot + Vector3.up * 20f, Vector3.down, out var ground, 60f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    spot = ground.point;
                // Facing toward + 180° turns each revived player back toward the landing spot.
                var respawned = master.Respawn(spot, Quaternion.Euler(0, toward + 180f, 0), true);
                if (respawned && rez) EffectManager.SpawnEffect(rez, new (){ origin = respawned.footPosition,
                                      rotation = respawned.transform.rotation }, true);
                index++;
                Log.Info($"revived after the duel: {master.name}");
            }
        }

        private IEnumerator OpenExit()
        {
            // The exit opens 3 s after the win, after the reward and revives.
            yield return new WaitForSeconds(3f);
            ValleyPortal.SpawnExit(ValleyArena.Exit);
        }
    }
}
