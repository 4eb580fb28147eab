/*
 * Prepares the arena scene when it loads and keeps the run's stage count and director timing right
 * around it. Init hooks run, stage and scene events. On load, Build puts layers on the scene's
 * colliders and adds walls, routes, water, scene info, a director parked under an inactive parent,
 * and post-processing. The sleepingDirector field links Director, which parks the director, to the
 * two places that wake it: the server scene-change hook, or Build itself when the Stage already
 * exists. After the scene is populated, Arrivals spends batches of credits on the first monsters,
 * and a coroutine later pays out their gold.
 */
using BepInEx.Configuration;
using RoR2;
using R2API.Networking;
using R2API.Networking.Interfaces;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using RoR2.Networking;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using RoR2BepInExPack;


namespace DravaRio.FinalValley
{
    // The Final Valley scene: once it loads, its root is given layers, walls, routes, water,
    // a sleeping director and post-processing.
    internal static class ValleyStage
    {
        /// <summary>
        /// The director parked under an inactive parent, or null once it is woken or when none was
        /// made. Waking means detaching it to the scene root and destroying that parent.
        /// </summary>
        private static GameObject sleepingDirector;

        /// <summary>
        /// Names of the scene's collider groups. Build matches only CrownsName; every other
        /// collider, trunks included, is put on the world layer.
        /// </summary>
        internal const string TrunksName = "TrunkColliders";
        internal const string CrownsName = "CrownColliders";

        /// <summary>
        /// Builds a new array from ValleyRoutes.routes on each call, one start and destination pair
        /// per route. Build passes it to ValleyNodes.Bake.
        /// </summary>
        internal static Geyser[] Geysers() => ValleyRoutes.routes.Select(r => new Geyser(r.at, r.to)).ToArray();

        /// <summary>
        /// Addressable paths resolved through Load. A missing asset is logged and comes back null,
        /// and PostProcessing and Director check for that.
        /// </summary>
        private static string PostProcess => RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_title_PostProcessing.ppSceneGolemplains_asset;
        private static string DirectorPrefab => RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common.Director_prefab;
        private static string GeyserPrefab => RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common_Props.Geyser_prefab;

        /// <summary>
        /// Every call adds another set of handlers, so this must run once.
        /// </summary>
        internal static void Init()
        {
            // Leaving the valley counts as a cleared stage; going into it does not.
            On.RoR2.Run.AdvanceStage += (orig, self, next) =>
            {
                // Only a move from the valley to a different scene counts. The count is raised
                // before orig runs, so orig already sees the new value. Example: leaving with
                // stageClearCount 4 sets it to 5.
                bool leaving = SceneCatalog.mostRecentSceneDef == ValleyContent.sceneDef && next != ValleyContent.sceneDef;
                if (leaving) self.NetworkstageClearCount = self.stageClearCount + 1;
                // Saved before orig. If the next scene is the valley, whatever orig did to the
                // count is undone. Example: entering with a count of 3 leaves it at 3 afterwards.
                int kept = self.stageClearCount;
                orig(self, next);
                if (next == ValleyContent.sceneDef) self.NetworkstageClearCount = kept;
            };

            // The scene is entered from the ground, not by falling out of a pod.
            On.RoR2.Stage.OnEnable += (orig, self) =>
            {
                // Assigned after orig, so this usePod value overrides whatever orig set.
                orig(self);
                if (SceneCatalog.mostRecentSceneDef == ValleyContent.sceneDef) self.usePod = false;
            };

            On.RoR2.Run.OnServerSceneChanged += (orig, self, sceneName) =>
            {
                // Wakes the parked director. SetParent with worldPositionStays true keeps its
                // place in the world, and destroying the inactive parent removes only the wrapper.
                if (sleepingDirector)
                {
                    Transform pack = sleepingDirector.transform.parent;
                    sleepingDirector.transform.SetParent(null, true);
                    if (pack) UnityEngine.Object.Destroy(pack.gameObject);
                }
                // Cleared in every case, so a director is woken at most once and never carried
                // into the next scene.
                sleepingDirector = null;
                orig(self, sceneName);
            };

            Stage.onServerStageBegin += stage =>
            {
                // Fires for every stage; any stage other than the valley returns before anything
                // is spawned.
                if (!stage || stage.sceneDef != ValleyContent.sceneDef) return;
                Log.Info($"in the valley by {(ValleySeal.ValleyMark == ValleySeal.Mark.Sun ? "day (the Sun's seal)" : "night (the Moon's seal)")}");
                ValleyKoi.SpawnSpots();
                if (ValleyMod.empty.Value) ValleyPortal.SpawnExit(ValleyArena.Exit);
                else
                {
                    ValleyDuel.Prelude();
                    ValleyChests.Spawn();
                }
            };

            // No waves in here.
            SceneDirector.onPostPopulateSceneServer += director =>
            {
                // This event passes the director and not the stage, so the scene is checked
                // through SceneInfo.instance.
                if (!SceneInfo.instance || SceneInfo.instance.sceneDef != ValleyContent.sceneDef) return;
                if (!ValleyMod.empty.Value) Arrivals(director);
                // StopDirectors runs whether or not monsters were spawned, and the number it
                // returns is logged.
                Log.Info($"no waves in the valley: {ValleyDuel.StopDirectors()} combat directors stopped after the first monsters");
            };

            UnityEngine.SceneManagement.SceneManager.sceneUnloaded += scene =>
            {
                // Drops the arena description that Build set, so nothing reads it after the scene
                // is gone.
                if (scene.name == "zfinalvalley") AllavoArena.current = null;
            };

            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name != "zfinalvalley") return;
                // An exception in Build is logged instead of escaping the sceneLoaded handler.
                // Setup may then be only partly done.
                try { Build(scene); }
                catch (Exception e) { Log.Error($"the Final Valley's setup failed: {e}"); }
            };
        }

        // Spends batches of credits on map spawns through the combat director, then pays the
        // monsters' gold once the party is there.
        private static void Arrivals(SceneDirector sceneDirector)
        {
            // Prefers the combat director on the scene director's object, then falls back to the
            // first live one in the global list.
            CombatDirector combat = sceneDirector ? sceneDirector.GetComponent<CombatDirector>() : null;
            if (!combat) combat = CombatDirector.instancesList.FirstOrDefault(d => d);
            if (!combat || !Run.instance)
            {
                Log.Warning("no combat director for the valley's monsters");
                return;
            }

            float batch = ValleyChests.BatchCredits();
            int batches = ValleyChests.Batches;

            // Saved so that the scene director's reward coefficient and elite bias apply only to
            // these spawns and are put back after the loop.
            float prevCoefficient = combat.expRewardCoefficient;
            float prevBias = combat.eliteBias;
            if (sceneDirector)
            {
                combat.expRewardCoefficient = sceneDirector.expRewardCoefficient;
                combat.eliteBias = sceneDirector.eliteBias;
            }

            float before = combat.totalCreditsSpent;
            // At least the set number of batches, and up to three times as many while less than
            // 60% of their credits has been spent.
            float target = batch * batches * 0.6f;
            int batchesDone = 0;
            // Example: with batches 4 and a batch of 100 credits, the target is 240. Four passes
            // always run. If they spent only 200, passes continue until 240 is reached or 12
            // passes are done.
            for (int i = 0; i < batches * 3 && (i < batches || combat.totalCreditsSpent - before < target); i++)
            {
                // Each pass overwrites the credit instead of adding to it, so whatever a pass left
                // unspent is dropped.
                combat.monsterCredit = batch;
                combat.SpendAllCreditsOnMapSpawns(null);
                batchesDone++;
            }
            // Zeroed so the director keeps no leftover credit from the arrivals.
            combat.monsterCredit = 0f;
            combat.expRewardCoefficient = prevCoefficient;
            combat.eliteBias = prevBias;
            Log.Info($"the valley's monsters (stage {ValleyMonsters.SealStageOrder}'s kind): {batchesDone} batches of {batch:0} credits for {Run.instance.participatingPlayerCount} player(s) " +
                     $"at coefficient {Run.instance.difficultyCoefficient:0.00}, {combat.totalCreditsSpent - before:0} spent");

            // The active scene's name is taken now, so the coroutine can give up if the scene
            // changes before it pays.
            AllavoPlugin.instance.StartCoroutine(PayWhenHere(SceneManager.GetActiveScene().name));
        }

        // Waits until the number of monsters stops changing, then pays out their gold.
        private static IEnumerator PayWhenHere(string scene)
        {
            // Starting at -1 means the first sample can never count as unchanged.
            int count = -1;
            int still = 0;
            // Ends after 12 seconds or after four samples in a row show the same non-zero count.
            // Example: counts 5, 8, 8, 8, 8, 8 give still 0, 0, 1, 2, 3, 4, so the loop ends after
            // the sixth sample, at 1.5 s.
            for (float waited = 0f; waited < 12f && still < 4; waited += 0.25f)
            {
                // Real time, so a changed time scale does not stretch the wait.
                yield return new WaitForSecondsRealtime(0.25f);
                int now = CharacterMaster.readOnlyInstancesList.Count(m => m && m.teamIndex == TeamIndex.Monster);
                // A count of zero never counts as settled, so an empty scene waits the full 12
                // seconds.
                still = now == count && now > 0 ? still + 1 : 0;
                count = now;
            }
            // A duel pays its own wave.
            if (SceneManager.GetActiveScene().name != scene || ValleyDuelController.instance) yield break;
            List<CharacterMaster> monsters = CharacterMaster.readOnlyInstancesList.Where(m => m && m.teamIndex == TeamIndex.Monster).ToList();
            // The gold the game gave is summed only so the log can compare it with what PayFor
            // pays.
            long gold = monsters.Sum(m => m.money);
            long paid = ValleyChests.PayFor(monsters);
            Log.Info($"the valley's {monsters.Count} monsters carry {paid} gold (the game gave them {gold}) for every player's chests ({ValleyChests.GoldForChests() / 1.1f:0})");
        }

        /// <summary>
        /// Blocks until the addressable load finishes. A failed load is logged, and the null result
        /// is returned for the caller to check.
        /// </summary>
        private static T Load<T>(string address) where T : UnityEngine.Object
        {
            var loaded = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(address).WaitForCompletion();
            if (!loaded) Log.Error($"no {typeof(T).Name} at {address}");
            return loaded;
        }

        /// <summary>
        /// With a parent, the new object keeps its local transform. Without one, it is moved into
        /// the given scene instead of staying in whichever scene is active.
        /// </summary>
        private static GameObject Make(string name, Scene scene, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent) go.transform.SetParent(parent, false);
            else SceneManager.MoveGameObjectToScene(go, scene);
            return go;
        }

        private static void Build(Scene scene)
        {
            GameObject pack = scene.GetRootGameObjects().FirstOrDefault(g => g.name == "FinalValley");
            if (!pack) { Log.Error("the Final Valley's scene has no FinalValley root"); return; }

            int solid = LayerIndex.world.intVal;
            int hullOnly = LayerIndex.collideWithCharacterHullOnly.intVal;
            // The true argument includes inactive colliders, so objects that are switched on later
            // also get their layer.
            foreach (Collider col in pack.GetComponentsInChildren<Collider>(true))
            {
                // The crowns stop bodies but not the camera.
                bool crown = col.name == CrownsName;
                col.gameObject.layer = crown ? hullOnly : solid;
                // Checked first so that a second Build does not add a duplicate component.
                if (crown && !col.GetComponent<NonSolidToCamera>()) col.gameObject.AddComponent<NonSolidToCamera>();
            }

            Transform sky = pack.transform.Find("Sky");
            if (sky) sky.gameObject.AddComponent<ValleySky>();

            // Day or night, by the seal.
            ValleyLook.Night = ValleySeal.ValleyMark == ValleySeal.Mark.Moon;
            ValleyLook.Apply(pack);

            // The scene gets its own GlobalEventManager object.
            Make("GameManager", scene).AddComponent<GlobalEventManager>();

            GameObject setup = Make("FinalValleyStage", scene);
            setup.AddComponent<ValleyHourCheck>();
            Walls(setup.transform, scene);
            // The geyser prefab is passed even when Load returned null for it.
            ValleyRoutes.Build(Make("Ways", scene, setup.transform).transform, Load<GameObject>(GeyserPrefab));
            River(setup.transform, scene);
            ValleyRipples ripples = Make("Ripples", scene, setup.transform).AddComponent<ValleyRipples>();
            // Ripples are set up from the root's Templates child. The koi then mark the ways using
            // those ripples, so this order is needed.
            ripples.Setup(pack.transform.Find("Templates"));
            ValleyKoi.MarkWays(ripples);

            Make("Ambience", scene, setup.transform).AddComponent<ValleyAmbience>();

            // The arena the duels stage on.
            AllavoArena.current = ValleyArena.Describe(ripples);

            // The flag is cleared before Bake, so later loads do not bake again.
            if (ValleyNodes.bakeOnLoad)
            {
                ValleyNodes.bakeOnLoad = false;
                ValleyNodes.Bake(Geysers());
            }

            // Info runs on every peer, but the director is made only on the server.
            Info(scene);

            if (NetworkServer.active)
            {
                Director(scene);
                // If the Stage is already up, the sleeping Director is woken here.
                if (Stage.instance && sleepingDirector)
                {
                    Log.Warning("the Stage came before the scene's setup: the Director wakes late");
                    Transform sleepingParent = sleepingDirector.transform.parent;
                    sleepingDirector.transform.SetParent(null, true);
                    UnityEngine.Object.Destroy(sleepingParent.gameObject);
                    sleepingDirector = null;
                }
            }

            PostProcessing(scene);
            Log.Info($"Final Valley ready (ground nodes {(ValleyNodes.ground ? "yes" : "NO")}, air nodes {(ValleyNodes.air ? "yes" : "NO")})");
        }

        private static void Info(Scene scene)
        {
            // The object stays inactive while its fields are filled. Components added to an
            // inactive object do not run Awake or OnEnable until it is activated.
            GameObject infoObject = Make("SceneInfo", scene);
            infoObject.SetActive(false);
            var info = infoObject.AddComponent<SceneInfo>();
            // The node assets are set on private fields by reflection. Either may be null, and the
            // log at the end of Build reports that.
            typeof(SceneInfo).GetField("groundNodesAsset", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(info, ValleyNodes.ground);
            typeof(SceneInfo).GetField("airNodesAsset", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(info, ValleyNodes.air);

            var classic = infoObject.AddComponent<RoR2.ClassicStageInfo>();
            // The server takes the pool for the seal's stage order; clients get
            // ValleyMonsters.Pool.
            RoR2.DccsPool monsters = NetworkServer.active ? ValleyMonsters.ForStage(ValleyMonsters.SealStageOrder) : ValleyMonsters.Pool;
            typeof(RoR2.ClassicStageInfo).GetField("monsterDccsPool", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(classic, monsters);
            typeof(RoR2.ClassicStageInfo).GetField("interactableDccsPool", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(classic, ValleyChests.Pool);
            // Both credit budgets are zero and there are no bonus credit objects, so the scene
            // info gives the scene director nothing to spend.
            classic.sceneDirectorInteractibleCredits = 0;
            classic.sceneDirectorMonsterCredits = 0;
            classic.bonusInteractibleCreditObjects = new RoR2.ClassicStageInfo.BonusInteractibleCreditObject[0];
            infoObject.SetActive(true);
        }

        private static void Director(Scene scene)
        {
            GameObject prefab = Load<GameObject>(DirectorPrefab);
            // On a failed load no director is made and sleepingDirector stays as it was.
            if (!prefab) return;

            // Kept under an inactive parent until the stage wakes it.
            GameObject pack = Make("SleepingDirector", scene);
            // The parent is deactivated before Instantiate, so the copy's components do not wake
            // when it is created.
            pack.SetActive(false);
            GameObject director = UnityEngine.Object.Instantiate(prefab, pack.transform);
            director.name = "Director";

            var identity = director.GetComponent<NetworkIdentity>();
            // Removed with DestroyImmediate so it is already gone before the director is first
            // activated.
            if (identity) UnityEngine.Object.DestroyImmediate(identity);

            var sceneDirector = director.GetComponent<SceneDirector>();
            // Cleared so the scene director has no teleporter card to place.
            if (sceneDirector) sceneDirector.teleporterSpawnCard = null;
            if (ValleyMod.empty.Value)
            {
                // No combat at all.
                foreach (CombatDirector combat in director.GetComponents<CombatDirector>()) UnityEngine.Object.DestroyImmediate(combat);
            }

            sleepingDirector = director;
        }

        // The Golem Plains profile, copied so the shared profile the game reuses stays untouched,
        // then hazed.
        private static void PostProcessing(Scene scene)
        {
            // The volume stays inactive until its profile is set. If the source profile is
            // missing, the early return leaves it inactive.
            GameObject volume = Make("PostProcess", scene);
            volume.layer = LayerIndex.postProcess.intVal;
            volume.SetActive(false);

            var post = volume.AddComponent<PostProcessVolume>();
            // Global, with priority 1 and full weight.
            post.isGlobal = true;
            post.priority = 1f;
            post.weight = 1f;

            PostProcessProfile source = Load<PostProcessProfile>(PostProcess);
            if (!source) return;
            var profile = UnityEngine.Object.Instantiate(source);
            // Instantiating the profile alone keeps references to the same settings objects. Each
            // entry is cloned so that Haze changes only copies.
            for (int i = 0; i < profile.settings.Count; i++)
            {
                if (profile.settings[i]) profile.settings[i] = UnityEngine.Object.Instantiate(profile.settings[i]);
            }

            ValleyLook.Haze(profile);

            post.sharedProfile = profile;
            volume.SetActive(true);
        }

        // Boxes around the terrain on the hull-only layer, with an out-of-bounds zone past them.
        private static void Walls(Transform parent, Scene scene)
        {
            Vector3 min = ValleyNodes.RegionMin, max = ValleyNodes.RegionMax;
            Vector3 centre = (min + max) * 0.5f;
            Vector3 extent = max - min;

            float height = 600f, thickness = 20f;
            // Walls are 600 high with their bottom 60 below min.y. Example: min.y of 0 puts the
            // centre at 240, so the walls span -60 to 540.
            float baseY = min.y - 60f + height * 0.5f;
            int hullOnly = LayerIndex.collideWithCharacterHullOnly.intVal;

            Action<string, Vector3, Vector3> wall = (name, at, size) =>
            {
                GameObject wallObject = Make(name, scene, parent);
                wallObject.layer = hullOnly;
                wallObject.transform.position = at;
                wallObject.AddComponent<BoxCollider>().size = size;
            };

            // Each wall lies just outside the region, half a thickness beyond its edge. The
            // upstream and downstream walls are two thicknesses wider to close the corners.
            // Example: extent.x of 500 gives a width of 540.
            wall("WallUpstream", new Vector3(centre.x, baseY, min.z - thickness * .5f), new Vector3(extent.x + thickness * 2f, height, thickness));
            wall("WallDownstream", new Vector3(centre.x, baseY, max.z + thickness * .5f), new Vector3(extent.x + thickness * 2f, height, thickness));
            wall("WallLeft", new Vector3(min.x - thickness * .5f, baseY, centre.z), new Vector3(thickness, height, extent.z + thickness * 2f));
            wall("WallRight", new Vector3(max.x + thickness * .5f, baseY, centre.z), new Vector3(thickness, height, extent.z + thickness * 2f));

            // Whatever still gets out is caught when it leaves this zone.
            GameObject bounds = Make("OutOfBounds", scene, parent);
            bounds.layer = LayerIndex.collideWithCharacterHullOnly.intVal;
            // Centred 170 above min.y with a height of 420, the zone spans min.y - 40 to min.y +
            // 380, and it reaches 30 past the region on each horizontal side.
            bounds.transform.position = new Vector3(centre.x, min.y + 170f, centre.z);
            BoxCollider box = bounds.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(extent.x + 60f, 420f, extent.z + 60f);
            MapZone zone = bounds.AddComponent<MapZone>();
            // TriggerExit means the zone acts when a body leaves the box, not when it enters.
            zone.triggerType = MapZone.TriggerType.TriggerExit;
            zone.zoneType = MapZone.ZoneType.OutOfBounds;
        }

        // A trigger over the water that spares falling bodies their fall damage.
        private static void River(Transform parent, Scene scene)
        {
            GameObject softWater = Make("SoftWater", scene, parent);
            softWater.layer = LayerIndex.collideWithCharacterHullOnly.intVal;
            // The position and size are fixed and not taken from the region. The box spans x -400
            // to 400, y -127 to -97 and z -480 to 320.
            softWater.transform.position = new Vector3(0f, -112f, -80f);
            var box = softWater.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(800f, 30f, 800f);
            softWater.AddComponent<ValleySoftWater>();
        }

        /// <summary>
        /// A route's start point and the point it sends bodies to.
        /// </summary>
        internal struct Geyser
        {
            public Vector3 at, to;
            public Geyser(Vector3 at, Vector3 to) { this.at = at; this.to = to; }
        }
    }

    // Keeps the sky under the camera without using its orientation.
    internal class ValleySky : MonoBehaviour
    {
        /// <summary>
        /// Subscribed only while enabled, so a disabled or destroyed sky leaves no handler on the
        /// static event.
        /// </summary>
        private void OnEnable() => Camera.onPreCull += Follow;
        private void OnDisable() => Camera.onPreCull -= Follow;

        /// <summary>
        /// Runs before any camera culls. It copies the camera's x and z, pins y at 0 and leaves the
        /// sky's rotation as it is.
        /// </summary>
        private void Follow(Camera camera)
        {
            Vector3 position = camera.transform.position;
            transform.position = new Vector3(position.x, 0f, position.z);
        }
    }

    // Bodies falling fast into the water take no fall damage.
    internal class ValleySoftWater : MonoBehaviour
    {
        private void OnTriggerStay(Collider other)
        {
            // Only the server applies the buff. Unity calls this on every physics step while a
            // collider stays in the trigger.
            if (!NetworkServer.active) return;
            var body = other.GetComponent<CharacterBody>();
            // Only downward speeds above 15 count. The half-second buff is applied again on each
            // step the body is still falling fast inside.
            if (body && body.characterMotor && body.characterMotor.velocity.y < -15f)
            {
                body.AddTimedBuff(JunkContent.Buffs.IgnoreFallDamage, 0.5f);
            }
        }
    }
}
