// The Final Valley stage: content, the seal and its portal, the stage's build, monsters, chests, the duel,
// the reward, routes and rides, nodes, and the fv_ commands.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace DravaRio.Tests
{
    /// <summary>
    /// Runs the Final Valley stage in a seeded game with the Allavo expansion on, covering its
    /// catalog entries, the seal that leads to it, stage counting on entering and leaving, chests,
    /// monsters, the duel, the reward, baked node graphs, routes and the fv_ commands. The
    /// plug-in's internal types and static members are reached by reflection through T, M, Get and
    /// Call, by short name. ToValley starts a run, visits a chosen stage and enters the valley. It
    /// bakes nodes only on its first call in the process, through the static baked flag that all
    /// valley tests share. Each test ends its run in a finally block.
    /// </summary>
    [Collection("Game")]
    public class ValleyStageTests
    {
        const string Valley = "zfinalvalley";
        /// <summary>
        /// Tries the DravaRio.FinalValley namespace first and falls back to DravaRio. If neither
        /// has the type, the null makes the callers throw.
        /// </summary>
        static Type T(string name) => typeof(AllavoPlugin).Assembly.GetType("DravaRio.FinalValley." + name) ?? typeof(AllavoPlugin).Assembly.GetType("DravaRio." + name);
        /// <summary>
        /// Takes the first static member of that name, public or not. [0] throws when there is
        /// none, and with overloads whichever comes first is used.
        /// </summary>
        static MemberInfo M(string type, string name) => T(type).GetMember(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)[0];
        /// <summary>
        /// Fields and properties are both read with a null target, so this works only for static
        /// members; any other member kind fails the cast.
        /// </summary>
        static object Get(string type, string name) => M(type, name) is FieldInfo f ? f.GetValue(null) : ((PropertyInfo)M(type, name)).GetValue(null);
        static object Call(string type, string name, params object[] args) => ((MethodInfo)M(type, name)).Invoke(null, args);
        /// <summary>
        /// The objects, active in the hierarchy, whose name starts with the prefix. Spawned copies
        /// keep the prefab name followed by "(Clone)", so a prefix finds them too.
        /// </summary>
        static GameObject[] Named(string prefix) => UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name.StartsWith(prefix) && g.activeInHierarchy).ToArray();

        // A run with the Allavo expansion on (the seal needs it), seeded.
        static void StartRun() => TheGame.StartRun(null, expansion: true, seed: 7);

        // The valley with its nodes: baked over the level once in this process (the baked file is dropped, so
        // every test process starts as a fresh install does, with none).
        static bool baked;
        /// <summary>
        /// The nodes file sits next to the plug-in's assembly.
        /// </summary>
        static string NodesFile => Path.Combine(Path.GetDirectoryName(typeof(AllavoPlugin).Assembly.Location), "FinalValley.nodes");
        /// <summary>
        /// fv_bake only arms a bake for the next valley load, so it must run before Valley. The
        /// file that load saves is deleted right after, and the flag stops later calls in this
        /// process from baking. The valley then runs for a second, and the text printed on entry is
        /// returned.
        /// </summary>
        static string ToValley(string from = "dampcave", string mark = "sun")
        {
            StartRun();
            TheGame.Scene(from);
            if (!baked) TheGame.Run("fv_bake");
            string printed = TheGame.Valley(mark);
            if (!baked) File.Delete(NodesFile);
            baked = true;
            TheGame.Wait(1f);
            return printed;
        }

        static Interactor Hands() => TheGame.Player.GetComponent<Interactor>();

        [Fact]
        public void ContentPutsBothStagesTheirLogsAndTextsInTheCatalogs()
        {
            // Both scene defs must exist, stay out of random stage selection and have stage order
            // 0. The day def must need the Allavo expansion.
            var day = SceneCatalog.FindSceneDef(Valley);
            var night = SceneCatalog.FindSceneDef("zfinalvalleynight");
            Assert.True(day && night);
            Assert.False(day.validForRandomSelection || night.validForRandomSelection);
            Assert.Equal(0, day.stageOrder);
            Assert.Same(Get("AllavoExpansion", "def"), day.requiredExpansion);
            Assert.NotNull(UnlockableCatalog.GetUnlockableDef("Logs.Stages.zfinalvalley"));
            Assert.NotNull(UnlockableCatalog.GetUnlockableDef("Logs.Stages.zfinalvalleynight"));
            string english = Language.GetString(day.nameToken);
            Assert.NotEqual(day.nameToken, english);
            try
            {
                // In Spanish the name must differ from both the English text and the raw token.
                // finally switches back to English, and the last assertion checks that.
                Language.SetCurrentLanguage("es");
                Assert.NotEqual(english, Language.GetString(day.nameToken));
                Assert.NotEqual(day.nameToken, Language.GetString(day.nameToken));
            }
            finally { Language.SetCurrentLanguage("en"); }
            Assert.Equal(english, Language.GetString(day.nameToken));
        }

        [Fact]
        public void ALoopLendsOneSealOnItsThirdOrFourthStageAndBuyingItArmsThePortal()
        {
            try
            {
                // through a loop: one seal, on its third or fourth stage
                StartRun();
                // lent keeps the stage where a seal showed. A stage may show 0..1 seals only while
                // none has shown yet and it is neither golemplains nor goolake; otherwise it must
                // show 0. So a loop has at most one seal, on its third or fourth stage.
                string lent = null;
                foreach (var stage in new[] { "golemplains", "goolake", "frozenwall", "dampcave" })
                {
                    TheGame.Scene(stage);
                    int here = Named("FinalValleySeal").Length;
                    Assert.InRange(here, 0, lent == null && stage != "golemplains" && stage != "goolake" ? 1 : 0);
                    if (here > 0) lent = stage;
                }
                Assert.NotNull(lent);

                // the same run again, to that stage: bought, its portal comes when the teleporter has charged
                StartRun();
                // The same seed brings the seal back on the same stage.
                TheGame.Scene(lent);
                var seal = Named("FinalValleySeal").Single();
                Assert.True(TeleporterInteraction.instance);
                // With enough money the seal is bought. It is then no longer available, and its
                // PortalSpawner is set to spawn.
                TheGame.Player.master.money = 10000;
                Assert.True(Hands().AttemptInteraction(seal));
                Assert.False(seal.GetComponent<PurchaseInteraction>().available);
                Assert.True(seal.GetComponent<PortalSpawner>().WillSpawn);
                Assert.True(Hands().AttemptInteraction(TeleporterInteraction.instance.gameObject));
                // The teleporter is started, and its charge duration plus one second must bring a
                // single portal whose name carries Sun or Moon, after the seal.
                TheGame.Wait(TeleporterInteraction.instance.chargeDuration + 1f);
                var portal = Named("FinalValleyPortal").Single();
                Assert.StartsWith("FinalValleyPortal" + (seal.name.Contains("Sun") ? "Sun" : "Moon"), portal.name);
                Assert.Same(SceneCatalog.FindSceneDef(Valley), portal.GetComponent<SceneExitController>().destinationScene);

                // chance 0: no seal in the whole loop
                ((BepInEx.Configuration.ConfigEntry<float>)Get("ValleyMod", "sealChance")).Value = 0f;
                StartRun();
                foreach (var stage in new[] { "frozenwall", "dampcave" })
                {
                    TheGame.Scene(stage);
                    // Three frames on each stage give a seal the chance to appear if one would.
                    TheGame.Frames(3);
                    Assert.Empty(Named("FinalValleySeal"));
                }
            }
            finally
            {
                ((BepInEx.Configuration.ConfigEntry<float>)Get("ValleyMod", "sealChance")).Value = 1f;
                TheGame.Run("run_end");
            }
        }

        /// <summary>
        /// Live masters on the monster team; destroyed ones are removed by the bool check.
        /// </summary>
        static CharacterMaster[] Monsters => CharacterMaster.readOnlyInstancesList.Where(m => m && m.teamIndex == TeamIndex.Monster).ToArray();
        /// <summary>
        /// A single blow of 1e9 damage at the body's own position.
        /// </summary>
        static void Kill(CharacterBody body) => body.healthComponent.TakeDamage(new DamageInfo { damage = 1e9f, position = body.transform.position });

        // A fight of the example's rival, whose run ends after.
        static void WithHealth(Action test)
        {
            try { test(); }
            finally { TheGame.Run("run_end"); }
        }
        // Blow after blow (its guard takes the edge off each) until the rival, bar by bar, has fallen.
        static string Defeat(CharacterMaster rival) => TheGame.Printed(() =>
        {
            // Up to 3000 blows, three frames apart, stopping once the rival master or its body is
            // gone. Two more frames run before the capture ends, so the fall's messages are
            // included.
            for (int i = 0; i < 3000 && rival && rival.GetBody(); i++) { Kill(rival.GetBody()); TheGame.Frames(3); }
            TheGame.Frames(2);
        });

        [Fact]
        public void TheDuelClearsTheValleyBringsTheRivalAndItsFallRewardsRevivesAndOpensTheWayOut() => WithHealth(() =>
        {
            // The player's body is killed before fv_duel. fv_duel must clear every monster and
            // disable every combat director, and the rival must come 2 to 3.5 seconds later as the
            // only monster.
            ToValley();
            Assert.NotEmpty(Monsters);
            var fallen = TheGame.Player;
            Kill(fallen);
            TheGame.Run("fv_duel");
            Assert.Empty(Monsters);
            Assert.All(CombatDirector.instancesList, d => Assert.False(d.enabled));
            TheGame.Wait(2f);
            Assert.Empty(Monsters);
            TheGame.Wait(1.5f);
            var rival = Assert.Single(Monsters);
            Assert.EndsWith("NarutoSixPathsMonsterMaster(Clone)", rival.name);
            // a rival takes the fight elsewhere in the valley: the duel and its rival move there
            AllavoArena.current.MoveDuel(new Vector3(30f, 0f, -40f));
            Assert.Equal(new Vector3(30f, 0f, -40f), Named("FinalValleyDuel(Clone)").Single().transform.position);
            // The rival is placed 1 unit above the new duel point.
            Assert.Equal(new Vector3(30f, 1f, -40f), rival.GetBody().transform.position);
            string said = Defeat(rival);
            // After the fall: the win message, one reward, a player body other than the killed
            // one, and the exit portal only after 3 more seconds.
            Assert.Contains(Language.GetString("QUANENIA_FINALVALLEY_DUEL_WON"), said);
            Assert.Single(Named("FinalValleyReward"));
            Assert.True(TheGame.Player && TheGame.Player != fallen);
            Assert.Empty(Named("FinalValleyPortalExit"));
            TheGame.Wait(3f);
            Assert.Single(Named("FinalValleyPortalExit"));

            // no rival on the moon's side: the chat says so and the way out opens
            ToValley(mark: "moon");
            // Both outputs are joined, so the NOONE message is found whichever of them prints it.
            said = TheGame.Run("fv_duel") + TheGame.Run("wait 5.5");
            Assert.Empty(Monsters);
            Assert.Contains(Language.GetString("QUANENIA_FINALVALLEY_DUEL_NOONE"), said);
            Assert.Single(Named("FinalValleyPortalExit"));
        });

        [Fact]
        public void TheValleyKeepsTheSealStagesCountHasNoPodAndAnEmptyValleyOpensItsWayOutAtOnce()
        {
            var empty = (BepInEx.Configuration.ConfigEntry<bool>)Get("ValleyMod", "empty");
            try
            {
                StartRun();
                // golemplains is left first, so one stage is already cleared before the valley.
                TheGame.Scene("golemplains");
                TheGame.Run("fv_leave");
                Assert.Equal(1, Run.instance.stageClearCount);
                TheGame.Run("fv_valley");
                // going in counts nothing, so the valley is the seal stage's place in the loop
                Assert.Equal(1, Run.instance.stageClearCount);
                // The valley spawns players without a pod. It keeps DirectorCore at the scene root
                // and has two live combat directors.
                Assert.False(Stage.instance.usePod);
                Assert.True(DirectorCore.instance && DirectorCore.instance.transform.parent == null);
                Assert.Equal(2, CombatDirector.instancesList.Count(d => d));
                // leaving counts the seal stage and the valley: as many in all as the run would have without the detour
                TheGame.Run("fv_leave");
                // 1 at entry, plus the seal stage and the valley, makes 3.
                Assert.Equal(3, Run.instance.stageClearCount);

                // With empty on, the valley opens its exit at once and has no duel seal, no
                // chests, no monsters and no live combat director; finally turns the setting off
                // again.
                empty.Value = true;
                TheGame.Run("fv_valley");
                Assert.Single(Named("FinalValleyPortalExit"));
                Assert.Empty(Named("FinalValleyDuelSeal"));
                Assert.Empty(Named("Chest"));
                Assert.Empty(Monsters);
                Assert.Empty(CombatDirector.instancesList.Where(d => d));
            }
            finally { empty.Value = false; TheGame.Run("run_end"); }
        }

        [Fact]
        public void TheRewardGivesEachPlayerOneItemOnce() => WithHealth(() =>
        {
            // the duel from the pillar's seal itself
            ToValley();
            // The duel starts from the pillar's seal. 3.5 s brings the rival, which Defeat then
            // brings down.
            Assert.True(Hands().AttemptInteraction(Named("FinalValleyDuelSeal").Single()));
            TheGame.Wait(3.5f);
            Defeat(Monsters.Single());
            var reward = Named("FinalValleyReward").Single();
            var inventory = TheGame.Player.master.inventory;
            // The sum of every item count in the inventory. The first take succeeds and the second
            // is refused; two seconds later the total is exactly one higher.
            int before = Enumerable.Range(0, ItemCatalog.itemCount).Sum(i => inventory.GetItemCount((ItemIndex)i));
            Assert.True(Hands().AttemptInteraction(reward));
            Assert.False(Hands().AttemptInteraction(reward));
            TheGame.Wait(2f);
            Assert.Equal(before + 1, Enumerable.Range(0, ItemCatalog.itemCount).Sum(i => inventory.GetItemCount((ItemIndex)i)));
        });

        /// <summary>
        /// Counts active spawned copies, whose names end in "(Clone)".
        /// </summary>
        static int Count(string prefix) => Named(prefix + "(Clone)").Length;

        [Fact]
        public void ChestsFollowTheSealStagesPlaceInItsLoopAndTheMonstersCarryTheirPrice()
        {
            try
            {
                ToValley("frozenwall");
                // From frozenwall: one small chest, two large chests, one large shop and no gold
                // chest. From dampcave (next): no small chest and one gold chest.
                Assert.Equal(new[] { 1, 2, 1, 0 }, new[] { Count("Chest1"), Count("Chest2"), Count("TripleShopLarge"), Count("GoldChest") });

                ToValley("dampcave");
                Assert.Equal(new[] { 0, 2, 1, 1 }, new[] { Count("Chest1"), Count("Chest2"), Count("TripleShopLarge"), Count("GoldChest") });
                // the legendary stands on a free node next to the nearest chest node to its spot (the lower river)
                var graph = SceneInfo.instance.groundNodes;
                // Every ground node that allows chests and has a position is measured against the
                // spot; the others count as 1e9 away. The gold chest must stand no nearer than the
                // nearest such node and at most 10 farther.
                var spot = new Vector3(0f, -129.69f, -199f);
                float nearest = Enumerable.Range(0, graph.nodeCount).Select(n => new NodeGraph.NodeIndex(n))
                    .Select(n => (graph.GetNodeFlags(n) & NodeFlags.NoChestSpawn) == 0 && graph.GetNodePosition(n, out var p) ? Vector3.Distance(p, spot) : 1e9f).Min();
                Assert.InRange(Vector3.Distance(Named("GoldChest(Clone)")[0].transform.position, spot), nearest, nearest + 10f);
                TheGame.Wait(3f);
                // The monsters' money together must equal the chests' price, give or take one per
                // monster.
                float price = (float)Call("ValleyChests", "GoldForChests");
                Assert.True(price > 400f);
                Assert.InRange(Monsters.Sum(m => (long)m.money), price - Monsters.Length, price + Monsters.Length);

                // fv_testeco sets what both read: twice the chests' sets and the price with them, twice the monsters' batches
                Assert.Contains("chests x2, monsters x2", TheGame.Run("fv_testeco 2 2"));
                // At x2 the chests come in 6 batches and their price goes up. A word instead of a
                // number is refused, and no arguments return both to x1, as finally does too.
                Assert.Equal(6, Get("ValleyChests", "Batches"));
                float twice = (float)Call("ValleyChests", "GoldForChests");
                Assert.True(twice > price);
                Assert.Contains("Argument 0 of fv_testeco is not a number", TheGame.Run("fv_testeco many"));
                Assert.Contains("chests x1, monsters x1", TheGame.Run("fv_testeco"));
            }
            finally { TheGame.Run("fv_testeco"); TheGame.Run("run_end"); }
        }

        static string[] Cards(DccsPool pool) => pool.poolCategories.SelectMany(c => c.alwaysIncluded).SelectMany(e => e.dccs.categories).SelectMany(c => c.cards).Select(c => c.spawnCard.name).OrderBy(n => n).ToArray();

        [Fact]
        public void TheMonstersAreTheSealStagesPoolsMergedWithTheRosterAsFallback()
        {
            try
            {
                ToValley("frozenwall");
                // The stage's private monster pool, read by reflection; Cards flattens its
                // always-included categories into sorted spawn card names.
                var pool = (DccsPool)typeof(ClassicStageInfo).GetField("monsterDccsPool", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ClassicStageInfo.instance);
                // frozenwall's and wispgraveyard's, without their champions
                Assert.Equal(new[] { "cscGreaterWisp", "cscJellyfish", "cscLemurian", "cscLemurianBruiser", "cscLesserWisp" }, Cards(pool));
                Assert.NotEmpty(Monsters);
                // Every live monster master must be one of those five.
                Assert.All(Monsters, m => Assert.Matches("^(GreaterWisp|Jellyfish|Lemurian|LemurianBruiser|LesserWisp)Master", m.name));

                // no pool for the second stages: the fixed roster
                ToValley("goolake");
                pool = (DccsPool)typeof(ClassicStageInfo).GetField("monsterDccsPool", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ClassicStageInfo.instance);
                // For goolake the valley's own pool is used, with 13 cards, the titan among them.
                Assert.Equal("dpFinalValleyMonsters", pool.name);
                Assert.Contains("cscTitanGolemPlains", Cards(pool));
                Assert.Equal(13, Cards(pool).Length);
            }
            finally { TheGame.Run("run_end"); }
        }

        [Fact]
        public void FvBakeSavesTheLevelsGraphsAndTheNextLoadReadsThemBack()
        {
            string file = NodesFile;
            try
            {
                StartRun();
                // fv_bake arms a bake, and the next fv_valley bakes and saves to the file. baked
                // is set, so ToValley will not bake again in this process.
                Assert.Contains("bake the next time", TheGame.Run("fv_bake"));
                string printed = TheGame.Run("fv_valley");
                baked = true;
                Assert.Contains("saved " + file, printed);
                var ground = (NodeGraph)Get("ValleyNodes", "ground");
                var air = (NodeGraph)Get("ValleyNodes", "air");
                // More than 100 ground nodes, the same graph SceneInfo uses, and every node within
                // x -60..60 and z -100..20.
                Assert.True(ground.nodeCount > 100);
                Assert.Same(ground, SceneInfo.instance.groundNodes);
                // only on the level: nothing off the ground box
                Assert.All(Enumerable.Range(0, ground.nodeCount), n => { ground.GetNodePosition(new NodeGraph.NodeIndex(n), out var p); Assert.InRange(p.x, -60f, 60f); Assert.InRange(p.z, -100f, 20f); });

                // Load reads the file back into new graph objects. For the ground and air graphs,
                // node positions, flags and the private link arrays must match, with the arrays
                // compared element by element.
                Call("ValleyNodes", "Load");
                var again = (NodeGraph)Get("ValleyNodes", "ground");
                Assert.NotSame(ground, again);
                foreach (var (a, b) in new[] { (ground, again), (air, (NodeGraph)Get("ValleyNodes", "air")) })
                {
                    Assert.Equal(a.nodeCount, b.nodeCount);
                    Assert.All(Enumerable.Range(0, a.nodeCount), n =>
                    {
                        a.GetNodePosition(new NodeGraph.NodeIndex(n), out var p); b.GetNodePosition(new NodeGraph.NodeIndex(n), out var q);
                        Assert.Equal(p, q);
                        Assert.Equal(a.GetNodeFlags(new NodeGraph.NodeIndex(n)), b.GetNodeFlags(new NodeGraph.NodeIndex(n)));
                    });
                    var links = typeof(NodeGraph).GetField("links", BindingFlags.NonPublic | BindingFlags.Instance);
                    Assert.Equal((NodeGraph.Link[])links.GetValue(a), (NodeGraph.Link[])links.GetValue(b));
                }
            }
            finally { File.Delete(file); TheGame.Run("run_end"); }
        }

        [Fact]
        public void FvPortalSealValleyAndLeaveDoWhatTheySay()
        {
            try
            {
                StartRun();
                TheGame.Scene("golemplains");
                var body = TheGame.Player;
                // At the origin facing +z, placement is fixed: the portal 8 ahead at (0, 0, 8),
                // and later the seal 6 ahead at (0, 0, 6).
                body.transform.position = Vector3.zero;
                body.transform.rotation = Quaternion.identity;
                Assert.Contains("portal to the valley at (0.00, 0.00, 8.00)", TheGame.Run("fv_portal moon"));
                var portal = Named("FinalValleyPortalMoon").Single();
                Assert.Same(SceneCatalog.FindSceneDef(Valley), portal.GetComponent<SceneExitController>().destinationScene);
                Assert.Equal("Moon", Get("ValleySeal", "forced").ToString());
                // Any mark other than moon gives a Sun portal and sets forced to Sun.
                TheGame.Run("fv_portal anything");
                Assert.Single(Named("FinalValleyPortalSun"));
                Assert.Equal("Sun", Get("ValleySeal", "forced").ToString());

                // A moon seal is placed with a cost above zero.
                TheGame.Run("fv_seal moon");
                var seal = Named("FinalValleySealMoon").Single();
                Assert.Equal(new Vector3(0f, 0f, 6f), seal.transform.position);
                Assert.True(seal.GetComponent<PurchaseInteraction>().cost > 0);

                // fv_valley keeps the forced mark: night
                TheGame.Run("fv_valley");
                Assert.Equal(Valley, SceneManager.GetActiveScene().name);
                Assert.True((bool)Get("ValleyLook", "Night"));
                // The run's next stage is read before fv_leave, which must land on it.
                var next = Run.instance.nextStageScene;
                TheGame.Run("fv_leave");
                Assert.Equal(next.cachedName, SceneManager.GetActiveScene().name);
            }
            finally { TheGame.Run("run_end"); }
        }

        [Fact]
        public void FvRivalPickupsStatusAndInspectDoWhatTheySay()
        {
            try
            {
                // On the title screen there is no run and no valley. fv_rival still takes a name
                // and flags one the master catalog lacks.
                TheGame.Scene("title");
                Assert.Contains("[FinalValley] no run", TheGame.Run("fv_status"));
                Assert.Contains("not in the valley", TheGame.Run("fv_duel"));
                Assert.Contains("rival: Nobody (NO such master)", TheGame.Run("fv_rival Nobody"));
                string moon = "QuaneniaSasukeRinneganMonsterMaster";
                Assert.True(MasterCatalog.FindMasterPrefab(moon));
                Assert.DoesNotContain("NO such", TheGame.Run("fv_rival " + moon));
                // The rival set beforehand is the one fv_duel brings into the valley. Setting none
                // afterwards clears it, and finally does the same.
                ToValley();
                TheGame.Run("fv_duel");
                TheGame.Wait(3.5f);
                Assert.Equal(moon + "(Clone)", Monsters.Single().name);
                Assert.Contains("rival: none", TheGame.Run("fv_rival none"));

                // Status shows the scene, the duel seal marked used, 0 of 2 combat directors on,
                // and the one rival as the only monster.
                string status = TheGame.Run("fv_status");
                Assert.Contains("scene zfinalvalley Stage", status);
                Assert.Contains("FinalValleyDuelSealSun(Clone)", status);
                Assert.Contains("(used)", status);
                Assert.Contains("combat directors on 0/2, monsters 1", status);
                Assert.Contains("[FinalValley] pickups: 0, drops flying: 0", TheGame.Run("fv_pickups"));

                var hud = RoR2.UI.HUD.readOnlyInstanceList.Single();
                // fv_inspect forces the scoreboard open on the single HUD, and fv_inspect off
                // releases it.
                TheGame.Run("fv_inspect");
                Assert.True(hud.shouldForceScoreboardToggle && hud.scoreboardActive);
                TheGame.Run("fv_inspect off");
                Assert.False(hud.shouldForceScoreboardToggle || hud.scoreboardActive);
            }
            finally { TheGame.Run("fv_rival none"); TheGame.Run("run_end"); }
        }

        [Fact]
        public void AKoiSpotsTouchRidesItsRouteAndTheRouteCommandsDoWhatTheySay()
        {
            try
            {
                ToValley();
                var body = TheGame.Player;
                // A static array of 20 routes. The one at index 3 is read through its "at" and
                // "to" fields by reflection.
                var routes = (Array)Get("ValleyRoutes", "routes");
                Assert.Equal(20, routes.Length);
                var route = routes.GetValue(3);
                Vector3 At(string name) => (Vector3)route.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(route);

                // fv_ride lists the ways and puts you by one; a way out of range moves nothing
                Assert.Contains("way 19:", TheGame.Run("fv_ride"));
                TheGame.Run("fv_ride 3");
                // fv_ride 3 puts the feet half a unit above the way's start. 20 is past the last
                // index, 19, so the body stays put, and a word is refused.
                Assert.Equal(At("at") + Vector3.up * 0.5f, body.footPosition);
                TheGame.Run("fv_ride 20");
                Assert.Equal(At("at") + Vector3.up * 0.5f, body.footPosition);
                Assert.Contains("is not an integer", TheGame.Run("fv_ride three"));

                // the koi spot nearest that way sends the body along it, through the ride message
                var spot = UnityEngine.Object.FindObjectsOfType(T("ValleyKoiSpot")).Cast<Component>().OrderBy(c => (c.transform.position - At("at")).sqrMagnitude).First();
                Assert.True(Hands().AttemptInteraction(spot.gameObject));
                Assert.NotNull(body.GetComponent(T("ValleyRide")));
                for (int i = 0; i < 600 && body.GetComponent(T("ValleyRide")); i++) TheGame.Frames(1);
                Assert.InRange(Vector3.Distance(body.footPosition, At("to")), 0f, 3f);

                // fv_throw: every player flies to the point
                TheGame.Run("fv_throw 10 0 -30");
                // The same ride component carries the body here, with the same wait and the same
                // 3-unit check at the given point.
                Assert.NotNull(body.GetComponent(T("ValleyRide")));
                for (int i = 0; i < 600 && body.GetComponent(T("ValleyRide")); i++) TheGame.Frames(1);
                Assert.InRange(Vector3.Distance(body.footPosition, new Vector3(10f, 0f, -30f)), 0f, 3f);

                // fv_probe: what stands in a column
                Assert.Contains("column (0, -40): 0.0 Ground up 1.00", TheGame.Run("fv_probe 0 -40 5"));
                Assert.Contains("Argument 0 of fv_probe is not a number", TheGame.Run("fv_probe here there"));
            }
            finally { TheGame.Run("run_end"); }
        }
    }
}
