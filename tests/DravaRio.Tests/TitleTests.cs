// The title screen valley, its menu switches, the joint entrance and the boss cinematic.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.UI;
using RoR2.UI.MainMenu;
using TMPro;
using UnityEngine;
using Xunit;

namespace DravaRio.Tests
{
    // A sibling mod's valley actor with a bare model, telling which beats of the clash it was given.
    public class TitleWitness : AllavoValleyActor
    {
        /// <summary>
        /// Shared by every witness and cleared by WithPairs, so the order of entries shows the
        /// order in which the clash called each actor.
        /// </summary>
        public static readonly List<string> beats = new List<string>();
        /// <summary>
        /// Each witness whose model was made, in the order they were made.
        /// </summary>
        public static readonly List<TitleWitness> made = new List<TitleWitness>();
        public readonly string pair;
        public TitleWitness(string pair) => this.pair = pair;
        protected override GameObject MakeModel() { made.Add(this); return new GameObject(); }
        /// <summary>
        /// Only witnesses whose model still exists (Unity's bool check) and is active, that is, the
        /// pair now standing in the valley.
        /// </summary>
        public static IEnumerable<TitleWitness> Shown => made.Where(w => w.model && w.model.activeSelf);
        /// <summary>
        /// The inherited naruto flag picks the prefix, so a beat reads, for example, "N run" or "S
        /// burst".
        /// </summary>
        string Side => naruto ? "N" : "S";
        protected override void Formed() => beats.Add(Side + " run");
        protected override void Met() => beats.Add(Side + " meet");
        protected override void Burst() => beats.Add(Side + " burst");
    }

    // A sibling mod's entrance: one intro state per hero, and an actor telling when it begins and ends.
    public class TitleNarutoIntro : EntityStates.EntityState { }
    /// <summary>
    /// Both intro states are empty; the tests only check that a body's state machine was switched
    /// to them, by type name.
    /// </summary>
    public class TitleSasukeIntro : EntityStates.EntityState { }
    public class TitleEntranceActor : AllavoEntranceActor
    {
        public static readonly List<string> log = new List<string>();
        /// <summary>
        /// Each log line carries the character of the body the actor was given, so the tests see
        /// which hero began or ended, and in what order.
        /// </summary>
        public override void Begin() => log.Add("begin " + Allavo.CharacterOf(body));
        public override void End() => log.Add("end " + Allavo.CharacterOf(body));
    }

    [Collection("Game")]
    public class TitleTests
    {
        /// <summary>
        /// Both registries and the session field are non-public statics, so they are reached
        /// through reflection with these flags.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;

        static Transform TitleScreen => MainMenuController.instance.titleMenuScreen.transform;
        /// <summary>
        /// Null when there is no valley stage; Unity's bool check on current counts a destroyed
        /// stage as missing too.
        /// </summary>
        static Transform Statues => AllavoValleyStage.current ? AllavoValleyStage.current.transform.Find("AllavoValleyStatues") : null;
        // The actors' models the stage holds.
        static List<GameObject> Models => AllavoValleyStage.current.GetComponentsInChildren<Transform>(true)
            .Where(t => t.parent == AllavoValleyStage.current.transform && t.name.StartsWith("AllavoValley ")).Select(t => t.gameObject).ToList();

        // A fresh session of the valley with only the pairs `register` gives (as sibling mods would), or with
        // the boot's pairs too when `keep`; the boot's registry, session and settings put back after.
        static void WithPairs(Action register, Action test, bool keep = false)
        {
            // The live registry is reached as an untyped IDictionary, so the test can empty it and
            // fill it again without knowing its key and value types.
            var pairs = (IDictionary)typeof(AllavoValley).GetField("pairs", Hidden).GetValue(null);
            var session = typeof(AllavoValley).GetField("onStatues", Hidden);
            // A copy of the entries is taken before any Clear, because clearing the live
            // dictionary would lose the boot's pairs.
            var saved = pairs.Keys.Cast<object>().ToDictionary(k => k, k => pairs[k]);
            object onStatues = session.GetValue(null);
            string last = AllavoValley.lastOpening.Value;
            bool clash = AllavoValley.clashOn.Value, shown = AllavoValley.shownOn.Value;
            // Without keep, only the pairs that register adds will exist during the test.
            if (!keep) pairs.Clear();
            // The witness lists are static, so they are emptied here or counts would carry over
            // from earlier tests.
            TitleWitness.beats.Clear();
            TitleWitness.made.Clear();
            try
            {
                register();
                // The session field is reset after registering and before the test, so the test's
                // first title load starts the fresh session this helper is meant to give.
                session.SetValue(null, -1);
                test();
            }
            finally
            {
                // Cleared first so pairs added by the test don't linger beside the restored ones.
                pairs.Clear();
                foreach (var pair in saved) pairs[pair.Key] = pair.Value;
                session.SetValue(null, onStatues);
                AllavoValley.lastOpening.Value = last;
                AllavoValley.clashOn.Value = clash;
                AllavoValley.shownOn.Value = shown;
                // Reloading the title rebuilds the valley from the restored registry and settings,
                // so the next test starts from the boot's state.
                TheGame.Scene("title");
            }
        }

        /// <summary>
        /// Each half gets a factory that makes a witness tagged with the pair name; leaving one out
        /// gives a half pair.
        /// </summary>
        static void Pair(string pair, bool naruto = true, bool sasuke = true)
        {
            if (naruto) AllavoValley.Register(pair, true, () => new TitleWitness(pair));
            if (sasuke) AllavoValley.Register(pair, false, () => new TitleWitness(pair));
        }

        [Fact]
        public void TheTitleBuildsTheStatuesAndPutsThePairOnThem()
        {
            TheGame.Scene("title");
            var statues = Statues;
            Assert.True(statues && statues.gameObject.activeInHierarchy);
            var shader = LegacyResourcesAPI.Load<Shader>("Shaders/Deferred/HGStandard");
            var tops = new List<Bounds>();
            foreach (var owner in new[] { "Hashirama", "Madara" })
            {
                var statue = statues.Find(owner);
                var collider = statue.GetComponentInChildren<MeshCollider>();
                // The collider of each statue must sit on layer 2, and every one of its renderers
                // must use the game's HGStandard shader.
                Assert.Equal(2, collider.gameObject.layer);
                Assert.All(statue.GetComponentsInChildren<MeshRenderer>(), r => Assert.Same(shader, r.sharedMaterial.shader));
                // Bounds are added in owner order, so index 0 is Hashirama's top and index 1
                // Madara's.
                tops.Add(collider.bounds);
            }
            // With only the boot's pairs, SixPaths is the pair expected on the statues.
            Assert.Equal(AllavoValley.SixPaths, AllavoValleyStage.current.PairName);
            // The example's two stand one on each statue's top.
            var feet = Models.Where(m => m.activeSelf).Select(m => m.transform.position).ToList();
            Assert.Equal(2, feet.Count);
            // A foot belongs to a statue when its y lies within 0.05 of that top's max y and its x
            // lies inside the top's x range, giving -1 otherwise; a foot at top + 0.03 inside the
            // range gives that statue's index.
            int StatueOf(Vector3 at) => tops.FindIndex(b => Mathf.Abs(at.y - b.max.y) < 0.05f && at.x >= b.min.x && at.x <= b.max.x);
            // Sorting lets either actor stand on either statue, but both statues must be used:
            // {0,0} or any -1 fails.
            Assert.Equal(new[] { 0, 1 }, feet.Select(StatueOf).OrderBy(i => i));
        }

        [Fact]
        public void WithNoPairTheValleyStaysClosedAndOnlyTheVoicesSwitchIsMade()
        {
            // Only Sage's Naruto is registered, so no complete pair exists.
            WithPairs(() => Pair(AllavoValley.Sage, sasuke: false), () =>
            {
                // Scene returns what was printed while the title loaded, and that text must hold
                // the notice.
                Assert.Contains("no pair installed", TheGame.Scene("title"));
                Assert.False(Statues);
                // "-" is the stage's pair name when none could open.
                Assert.Equal("-", AllavoValleyStage.current.PairName);
                // The voice switch is built with no pair at all, while the valley switches need
                // one.
                Assert.True(TitleScreen.Find("AllavoVoiceSwitch"));
                Assert.False(TitleScreen.Find("AllavoValleySwitches"));
            });
        }

        [Fact]
        public void APairWithANullHalfLeavesTheStatuesToTheExamplesPair()
        {
            // keep: true leaves the boot's pairs in place, and Sage's Sasuke is registered with a
            // null factory.
            WithPairs(() => { Pair(AllavoValley.Sage, sasuke: false); AllavoValley.Register(AllavoValley.Sage, false, null); }, () =>
            {
                // Sage comes after the saved Shippuden, but its Sasuke was registered null.
                AllavoValley.lastOpening.Value = AllavoValley.Shippuden;
                TheGame.Scene("title");
                Assert.Equal(AllavoValley.SixPaths, AllavoValleyStage.current.PairName);
                // Two active models show that both halves of SixPaths were built.
                Assert.Equal(2, Models.Count(m => m.activeSelf));
            }, keep: true);
        }

        [Fact]
        public void TheSessionOpensAfterTheSavedPairAndEachClashWalksTheRingPastHalfPairs()
        {
            // Worked ring: saved Shippuden, then Sage, which is skipped for its missing Naruto, so
            // SixPaths opens; the first clash wraps to Shippuden, and a later one passes Sage
            // again back to SixPaths.
            WithPairs(() => { Pair(AllavoValley.Shippuden); Pair(AllavoValley.Sage, naruto: false); Pair(AllavoValley.SixPaths); }, () =>
            {
                AllavoValley.lastOpening.Value = AllavoValley.Shippuden;
                TheGame.Scene("title");
                // After Shippuden comes Sage, which lacks its Naruto: SixPaths opens, and is saved.
                Assert.Equal(AllavoValley.SixPaths, AllavoValleyStage.current.PairName);
                Assert.Equal(AllavoValley.SixPaths, AllavoValley.lastOpening.Value);
                // The opening pair is written to the plugin's config file on disk as well as held
                // in memory.
                Assert.Contains("Last opening pair = SixPaths", File.ReadAllText(TheGame.ConfigFile("com.Quanenia.DravaRio.cfg")));
                // By 14.5 s the first clash has happened and the valley has switched to Shippuden;
                // the only shown witnesses are Shippuden's two, so SixPaths' models are hidden.
                TheGame.Wait(14.5f);
                Assert.Equal(AllavoValley.Shippuden, AllavoValleyStage.current.PairName);
                Assert.Equal(new[] { AllavoValley.Shippuden, AllavoValley.Shippuden }, TitleWitness.Shown.Select(w => w.pair));
                // 44 s more (58.5 s in all) brings the next switch, past Sage to SixPaths, and the
                // saved opening is still SixPaths.
                TheGame.Wait(44f);
                Assert.Equal(AllavoValley.SixPaths, AllavoValleyStage.current.PairName);
                Assert.Equal(AllavoValley.SixPaths, AllavoValley.lastOpening.Value);
            });
        }

        [Fact]
        public void ThePairClashesAfterTheFirstWaitThenAfterTheNext()
        {
            // One complete pair with the clash on, so the same pair clashes each time.
            WithPairs(() => Pair(AllavoValley.SixPaths), () =>
            {
                AllavoValley.clashOn.Value = true;
                TheGame.Scene("title");
                // Worked timing: nothing at 9.5 s; by 12.5 s both ran and met, Naruto's beat
                // before Sasuke's each time; by 14 s the two bursts make six.
                TheGame.Wait(9.5f);
                Assert.Empty(TitleWitness.beats);
                TheGame.Wait(3f);
                Assert.Equal(new[] { "N run", "S run", "N meet", "S meet" }, TitleWitness.beats);
                TheGame.Wait(1.5f);
                Assert.Equal(6, TitleWitness.beats.Count);
                // Both witnesses are still shown after the clash, so the single pair stays up.
                Assert.Equal(2, TitleWitness.Shown.Count());
                // At 53.5 s there are still six beats; by 56.5 s the next clash has added four, so
                // the second wait is much longer than the first.
                TheGame.Wait(39.5f);
                Assert.Equal(6, TitleWitness.beats.Count);
                TheGame.Wait(3f);
                Assert.Equal(10, TitleWitness.beats.Count);
            });
        }

        [Fact]
        public void ThePairStandsWithTheClashOffOrOffTheTitleScreen()
        {
            WithPairs(() => Pair(AllavoValley.SixPaths), () =>
            {
                AllavoValley.clashOn.Value = false;
                TheGame.Scene("title");
                // Positions taken right after loading, so the 50 s wait can show that nothing
                // moved.
                var perched = Models.Select(m => m.transform.position).ToList();
                TheGame.Wait(50f);
                Assert.Empty(TitleWitness.beats);
                Assert.Equal(perched, Models.Select(m => m.transform.position));
                // On another menu screen the clash waits too.
                AllavoValley.clashOn.Value = true;
                // A bare menu screen made the desired one takes the title screen's place, so with
                // the clash on again nothing may happen for 50 s; WithPairs reloads the title
                // afterwards.
                var other = new GameObject("OtherMenu", typeof(RectTransform)).AddComponent<BaseMainMenuScreen>();
                MainMenuController.instance.SetDesiredMenuScreen(other);
                TheGame.Wait(50f);
                Assert.Empty(TitleWitness.beats);
            });
        }

        [Fact]
        public void TheTitleMenuSwitchesFlipTheirSettings()
        {
            // The three settings are saved here and put back in the finally, since the clicks
            // change them.
            bool japanese = AllavoVoices.japanese.Value, clash = AllavoValley.clashOn.Value, shown = AllavoValley.shownOn.Value;
            try
            {
                TheGame.Scene("title");
                // Loading the title twice runs both builders again, so any duplicate switch would
                // show up in the counts below.
                TheGame.Scene("title");
                // Built once each, though both the menu's start and the stage build them.
                Assert.Single(TitleScreen.GetComponentsInChildren<Transform>(true), t => t.name == "AllavoVoiceSwitch");
                Assert.Single(TitleScreen.GetComponentsInChildren<Transform>(true), t => t.name == "AllavoValleySwitches");
                // The voice row has one button; the valley row has button 0 for the valley being
                // shown and button 1 for the clash.
                var voices = TitleScreen.Find("AllavoVoiceSwitch/AllavoValleySwitch0").gameObject;
                var valley = TitleScreen.Find("AllavoValleySwitches/AllavoValleySwitch0").gameObject;
                // Known starting values, so each click's flip can be predicted.
                AllavoVoices.japanese.Value = false;
                AllavoValley.clashOn.Value = AllavoValley.shownOn.Value = true;

                // Each click flips the setting: false to true, then back to false, with the label
                // following.
                TheGame.Run("click AllavoVoiceSwitch/AllavoValleySwitch0");
                Assert.True(AllavoVoices.japanese.Value);
                Assert.Contains("JAPANESE", voices.GetComponentInChildren<TextMeshProUGUI>().text);
                TheGame.Run("click AllavoVoiceSwitch/AllavoValleySwitch0");
                Assert.False(AllavoVoices.japanese.Value);

                // Off, the valley also stops the clash, and the stage hides it all.
                TheGame.Run("click AllavoValleySwitches/AllavoValleySwitch0");
                Assert.False(AllavoValley.shownOn.Value);
                Assert.False(AllavoValley.clashOn.Value);
                Assert.Contains("OFF", valley.GetComponentInChildren<TextMeshProUGUI>().text);
                // The stage applies shownOn on the next frame, so one frame passes before the
                // statues and models are checked.
                TheGame.Frames(1);
                Assert.False(Statues.gameObject.activeSelf);
                Assert.DoesNotContain(Models, m => m.activeSelf);
                // Showing the valley again leaves the clash off: clashOn stays false until button
                // 1 is clicked.
                TheGame.Run("click AllavoValleySwitches/AllavoValleySwitch0");
                TheGame.Frames(1);
                Assert.True(AllavoValley.shownOn.Value);
                Assert.True(Statues.gameObject.activeSelf);
                Assert.Equal(2, Models.Count(m => m.activeSelf));

                TheGame.Run("click AllavoValleySwitches/AllavoValleySwitch1");
                Assert.True(AllavoValley.clashOn.Value);
                TheGame.Run("click AllavoValleySwitches/AllavoValleySwitch1");
                Assert.False(AllavoValley.clashOn.Value);
            }
            finally
            {
                AllavoVoices.japanese.Value = japanese;
                AllavoValley.clashOn.Value = clash;
                AllavoValley.shownOn.Value = shown;
            }
        }

        // A run as the example's Naruto, with both heroes' entrances registered (as their mods would: an intro
        // state each); the registry put back after.
        static void WithEntrances(Action test)
        {
            // The entrance registry is copied before the test's two registrations, which may
            // replace the boot's entries for the same keys.
            var members = (IDictionary)typeof(AllavoEntrance).GetField("members", Hidden).GetValue(null);
            var saved = members.Keys.Cast<object>().ToDictionary(k => k, k => members[k]);
            // Registered before the run starts, so that run's bodies can get the entrances.
            AllavoEntrance.Register(AllavoEntrance.Naruto, typeof(TitleNarutoIntro), () => new TitleEntranceActor());
            AllavoEntrance.Register(AllavoEntrance.Sasuke, typeof(TitleSasukeIntro), () => new TitleEntranceActor());
            TitleEntranceActor.log.Clear();
            try
            {
                TheGame.StartRun();
                test();
            }
            finally
            {
                // The run is ended before the registry is restored, even when an assert fails, so
                // no entrance is left running on the restored entries.
                TheGame.Run("run_end");
                members.Clear();
                foreach (var member in saved) members[member.Key] = member.Value;
            }
        }

        /// <summary>
        /// The type name of the current state on the body's "Body" state machine, or null when it
        /// has none.
        /// </summary>
        static string StateOf(CharacterBody body) => EntityStateMachine.FindByCustomName(body.gameObject, "Body").state?.GetType().Name;
        /// <summary>
        /// The first live body of that character; First throws when there is none.
        /// </summary>
        static CharacterBody Body(string character) => CharacterBody.readOnlyInstancesList.First(b => Allavo.CharacterOf(b) == character);

        [Fact]
        public void AllavoEntranceBringsTheTwoInAndLetsGoOfAllItTookWhenItEnds()
        {
            WithEntrances(() =>
            {
                var rig = StandIn.Game.user.cameraRigController;
                // The console command starts the entrance, and one second later its scene must
                // exist.
                TheGame.Run("allavo_entrance");
                TheGame.Wait(1f);
                Assert.True(AllavoEntranceScene.current);
                var naruto = Body(AllavoEntrance.Naruto);
                var sasuke = Body(AllavoEntrance.Sasuke);
                // The scene must hold the very bodies found in the world.
                Assert.Same(naruto, AllavoEntranceScene.current.naruto);
                Assert.Same(sasuke, AllavoEntranceScene.current.sasuke);
                Assert.Equal(nameof(TitleNarutoIntro), StateOf(naruto));
                Assert.Equal(nameof(TitleSasukeIntro), StateOf(sasuke));
                // Begin is called for Naruto first, then for Sasuke.
                Assert.Equal(new[] { "begin " + AllavoEntrance.Naruto, "begin " + AllavoEntrance.Sasuke }, TitleEntranceActor.log);
                // While the scene runs it holds the camera rig's override, and fading stays off.
                Assert.True(rig.hasOverride);
                Assert.False(rig.enableFading);

                // By 8.5 s the scene is gone: the two ends follow the two begins in the same
                // order, the rig is released, fading is back and the camera object is destroyed.
                TheGame.Wait(7.5f);
                Assert.False(AllavoEntranceScene.current);
                Assert.Equal(new[] { "end " + AllavoEntrance.Naruto, "end " + AllavoEntrance.Sasuke }, TitleEntranceActor.log.Skip(2));
                Assert.False(rig.hasOverride);
                Assert.True(rig.enableFading);
                Assert.False(GameObject.Find("AllavoCamera"));
            });
        }

        [Fact]
        public void ReadyFromBothPlayersStartsTheEntranceButNotWhenTheSecondIsLate()
        {
            WithEntrances(() =>
            {
                var naruto = StandIn.Game.user.cachedBody;
                // A second player is added with the SasukeRinnegan body, so the run has both
                // heroes.
                var sasuke = Run.instance.AddPlayer(null, Allavo.OwnBodyPrefab(Allavo.SasukeRinnegan)).GetBody();
                Assert.True(AllavoEntrance.Awaited(naruto));
                // One ready alone, even after a frame has passed, starts no scene.
                AllavoEntrance.Ready(naruto);
                TheGame.Frames(1);
                Assert.False(AllavoEntranceScene.current);
                AllavoEntrance.Ready(sasuke);
                // The second ready starts the scene within 0.1 s and puts Sasuke in his intro
                // state.
                TheGame.Wait(0.1f);
                Assert.True(AllavoEntranceScene.current);
                Assert.Equal(nameof(TitleSasukeIntro), StateOf(sasuke));
                // Scene gives the running scene that holds the body it is asked about.
                Assert.Same(AllavoEntranceScene.current, AllavoEntrance.Scene(naruto));
                // Waiting 8 s lets this entrance finish before the next stage loads.
                TheGame.Wait(8f);

                TheGame.Scene("golemplains");
                // The new stage has its own bodies, so both are found again.
                naruto = Body(AllavoEntrance.Naruto);
                sasuke = Body(AllavoEntrance.Sasuke);
                AllavoEntrance.Ready(naruto);
                // Worked gap: readies a frame apart started the scene above, but 6.5 s between
                // them is too long, so the second ready only prints a notice.
                TheGame.Wait(6.5f);
                // Printed returns the console text written while the action runs.
                string printed = TheGame.Printed(() => { AllavoEntrance.Ready(sasuke); TheGame.Frames(1); });
                Assert.Contains("ready too late", printed);
                Assert.False(AllavoEntranceScene.current);
            });
        }

        [Fact]
        public void TheBossCinematicTakesTheRigAndGivesItBackOnStopOrWhenTheBossIsGone()
        {
            TheGame.StartRun();
            try
            {
                var rig = StandIn.Game.user.cameraRigController;
                var player = StandIn.Game.user.cachedBody;
                // Two passes: the first ends the cinematic with Stop, the second by destroying the
                // boss.
                foreach (bool byStop in new[] { true, false })
                {
                    var boss = UnityEngine.Object.Instantiate(Allavo.OwnBodyPrefab(Allavo.SasukeRinnegan)).GetComponent<CharacterBody>();
                    boss.gameObject.SetActive(true);
                    // A five-second entrance cinematic; after one frame its component exists and
                    // holds the rig.
                    AllavoBossCinematic.Play(boss, AllavoBossCinematic.Kind.Entrance, 5f);
                    TheGame.Frames(1);
                    var cinematic = UnityEngine.Object.FindObjectOfType<AllavoBossCinematic>();
                    Assert.True(rig.IsOverrideCam(cinematic));
                    Assert.False(rig.enableFading);
                    // The player is made invincible while the cinematic holds the camera.
                    Assert.True(player.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
                    if (byStop) AllavoBossCinematic.Stop(boss); else UnityEngine.Object.Destroy(boss.gameObject);
                    // Within two frames, either ending must release the rig and turn fading back
                    // on.
                    TheGame.Frames(2);
                    Assert.False(rig.hasOverride);
                    Assert.True(rig.enableFading);
                    // Only the Stop pass still has a live boss to clean up; Unity's bool check
                    // skips the destroyed one.
                    if (boss) UnityEngine.Object.Destroy(boss.gameObject);
                    TheGame.Wait(1f);
                    // A second later the letterbox object must be gone too.
                    Assert.False(GameObject.Find("AllavoBossLetterbox"));
                }
            }
            finally { TheGame.Run("run_end"); }
        }
    }
}
