// The core, the network and the console: allavo_test/ally_cast/reset/netwatch_test, combos, gifts,
// feel, team-ups and their HUD, marks, kit recharge and profiles, as the plug-in runs them in a hosted run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using BepInEx;
using EntityStates;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using Sibling;
using Xunit;
using Object = UnityEngine.Object;

namespace DravaRio.Tests
{
    // A sibling mod for these tests, woken by the loader like any survivor mod: Haku and Zabuza (a combo pair and
    // the IceDragon team-up, which the example's pair has no data for) with the example's bodies, their masters and
    // their combo halves. No survivor defs, so the lobby's survivors stay the example's.
    [BepInDependency(AllavoPlugin.MODUID)]
    [BepInPlugin("com.Quanenia.CoreTests", "CoreTests", "1.0.0")]
    public class CorePairPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Both characters, their masters and the two half state types go into one pack, which
        /// reaches the game through the provider added to collectContentPackProviders. CoreHalfA is
        /// registered for side a and CoreHalfB for side b, which the combo tests check with IsType.
        /// </summary>
        void Awake()
        {
            var pack = new ContentPack { identifier = "com.Quanenia.CoreTests" };
            Character(pack, Allavo.Haku);
            Character(pack, Allavo.Zabuza);
            // Looked up here with Haku first, while the combo tests ask with Zabuza first and
            // compare with Assert.Same, so they rely on For giving the same combo either way.
            var combo = AllavoCombos.For(Allavo.Haku, Allavo.Zabuza);
            Allavo.RegisterPart<CoreHalfA>(combo.id, combo.a);
            Allavo.RegisterPart<CoreHalfB>(combo.id, combo.b);
            pack.entityStateTypes.Add(new[] { typeof(CoreHalfA), typeof(CoreHalfB) });
            ContentManager.collectContentPackProviders += add => add(new ExamplePlugin.Content(pack));
        }

        static void Character(ContentPack pack, string id)
        {
            // The master prefab's name swaps Body for MonsterMaster in the prefixed name, and its
            // CharacterMaster points at this body.
            string name = Allavo.OwnNamePrefix + id;
            var body = ExamplePlugin.Body(id);
            var master = ExamplePlugin.Prefab(name.Replace("Body", "MonsterMaster"));
            master.AddComponent<CharacterMaster>().bodyPrefab = body;
            master.AddComponent<BaseAI>();
            pack.bodyPrefabs.Add(new[] { body });
            pack.masterPrefabs.Add(new[] { master });
            Allavo.RegisterCharacter(id, _ => false, null);
        }
    }

    // The pair's combo halves: the library's own part, nothing added; one type per side.
    public class CoreHalf : AllavoPart { }
    /// <summary>
    /// A type per side lets tests tell the sides apart with IsType, while CoreRun.InCombo accepts
    /// either through the shared base.
    /// </summary>
    public class CoreHalfA : CoreHalf { }
    public class CoreHalfB : CoreHalf { }

    // A run on the valley stage with the local player playing the character (the example's Naruto unless said),
    // and what the tests share.
    static class CoreRun
    {
        static readonly Assembly mod = typeof(AllavoPlugin).Assembly;
        /// <summary>
        /// Assembly.GetType gives null for a missing type, so renaming AllavoDirector makes this
        /// initializer throw and every use of CoreRun fail with TypeInitializationException; a
        /// renamed field fails at the first CombosEnabled access instead.
        /// </summary>
        static readonly FieldInfo combos = mod.GetType("DravaRio.AllavoDirector").GetField("combosEnabled");
        /// <summary>
        /// A static field keeps its value between tests, so each test that sets it true sets it
        /// back to false in its finally.
        /// </summary>
        public static bool CombosEnabled { get => (bool)combos.GetValue(null); set => combos.SetValue(null, value); }

        /// <summary>
        /// Each test's player stands at the origin with no rotation, facing +z; the fixed positions
        /// in the asserts, such as the ally at (2, 0, 3), are measured from there. Two frames run
        /// before the body is read.
        /// </summary>
        public static CharacterBody Start(string character = Allavo.NarutoSixPaths)
        {
            TheGame.StartRun("zfinalvalley");
            var master = StandIn.Game.user.cachedMaster;
            master.bodyPrefab = Allavo.OwnBodyPrefab(character);
            master.Respawn(Vector3.zero, Quaternion.identity);
            TheGame.Frames(2);
            return master.GetBody();
        }

        public static void End() => TheGame.Run("run_end");

        // Test allies kept past a stage go when the test ends.
        public static void Dismiss()
        {
            // A master that NextStage moved to DontDestroyOnLoad outlives scene loads, so tests
            // using NextStage call this after End; DestroyImmediate takes it out before the next
            // test starts.
            foreach (var master in CharacterMaster.readOnlyInstancesList.ToArray())
                if (master && master.GetComponent<AllavoTestAlly>()) { master.DestroyBody(); Object.DestroyImmediate(master.gameObject); }
        }

        // allavo_test <word> from the player: the test ally it summoned.
        public static CharacterBody Ally(string word)
        {
            // Masters from before the command are set aside: no new one gives null, and two would
            // make SingleOrDefault throw.
            var before = CharacterMaster.readOnlyInstancesList.ToList();
            TheGame.Run("allavo_test " + word);
            var master = CharacterMaster.readOnlyInstancesList.Except(before).SingleOrDefault();
            return master ? master.GetBody() : null;
        }

        public static EntityState BodyState(CharacterBody body) => EntityStateMachine.FindByCustomName(body.gameObject, "Body").state;
        public static bool InCombo(CharacterBody body) => BodyState(body) is CoreHalf;

        // Every object of that name that showed up frame by frame over the span.
        public static HashSet<GameObject> Seen(string name, float seconds)
        {
            // One frame per 1/60 s step, so 0.2 s runs about 12 frames, float rounding in the sum
            // possibly adding one. Each object is kept once and stays in the set after it is
            // destroyed, so a test can later check it is gone.
            var seen = new HashSet<GameObject>();
            for (float t = 0; t < seconds; t += 1f / 60f)
            {
                TheGame.Frames(1);
                foreach (var transform in Object.FindObjectsOfType<Transform>())
                    if (transform.name == name) seen.Add(transform.gameObject);
            }
            return seen;
        }

        static NetworkInstanceId Id(CharacterBody body) => body.GetComponent<NetworkIdentity>().netId;

        // A message of the mod's sent to the server as another machine sends it.
        static void ToServer(string type, params object[] args)
            => ((INetMessage)Activator.CreateInstance(mod.GetType("DravaRio." + type), args)).Send(NetworkDestination.Server);

        // A press as another machine's AllavoInput sends it.
        public static void RemotePress(CharacterBody body) => ToServer("PressMessage", Id(body), body.footPosition);

        // A team-up request as another machine's AllavoReactions.Fire sends it.
        public static void RemoteTeamUp(string id, CharacterBody a, CharacterBody b, uint tagA, uint tagB)
            => ToServer("ReactMessage", id, Id(a), Id(b), Vector3.zero, tagA, tagB, 0f);

        // The next stage of the run, the player and the ally going with it as the game's allies do: the body of each.
        public static (CharacterBody, CharacterBody) NextStage(CharacterBody ally)
        {
            // DontDestroyOnLoad must come before the stage loads, or the load destroys the master
            // with the old scene. The ally's new body appears at (2, 0, 3), where allavo_test put
            // it; callers replace both body references with the returned ones.
            var master = ally.master;
            Object.DontDestroyOnLoad(master.gameObject);
            TheGame.Scene("zfinalvalley");
            return (StandIn.Game.user.cachedBody, master.Respawn(new Vector3(2f, 0f, 3f), Quaternion.identity));
        }
    }

    [Collection("Game")]
    public class CoreConsoleTests
    {
        /// <summary>
        /// From the origin facing +z, 3 ahead and 2 right is (2, 0, 3); Assert.Equal uses
        /// Vector3.Equals, which is exact, not the tolerant ==.
        /// </summary>
        [Fact]
        public void AllavoTestSummonsAnAllyOfTheCharacterBesideTheSender()
        {
            var player = CoreRun.Start();
            try
            {
                var ally = CoreRun.Ally("rinnegan");
                Assert.NotNull(ally);
                Assert.Equal(Allavo.SasukeRinnegan, Allavo.CharacterOf(ally));
                Assert.Same(player.master, ally.master.GetComponent<AllavoTestAlly>().owner);
                Assert.Equal(TeamIndex.Player, ally.teamComponent.teamIndex);
                // 3 ahead and 2 to the right of the sender
                Assert.Equal(new Vector3(2f, 0f, 3f), ally.footPosition);
                Assert.True(Allavo.IsPerson(ally.master));
            }
            finally { CoreRun.End(); }
        }

        [Fact]
        public void AllavoTestRefusesAnUnknownOrUnloadedCharacterOrASenderWithNoBody()
        {
            // With no run there is no sender body, so even a registered character gets the usage
            // line. Contains checks only its start, naruto|sage|, so renaming those first two
            // words breaks these asserts; the unchanged master count shows no refusal summoned
            // anyone.
            TheGame.Run("run_end");
            Assert.Contains("allavo_test naruto|sage|", TheGame.Run("allavo_test haku"));
            CoreRun.Start();
            try
            {
                int masters = CharacterMaster.readOnlyInstancesList.Count;
                Assert.Contains("allavo_test naruto|sage|", TheGame.Run("allavo_test itachi"));
                Assert.Contains("allavo_test naruto|sage|", TheGame.Run("allavo_test"));
                Assert.Contains("allavo_test: KabutoBody isn't loaded", TheGame.Run("allavo_test kabuto"));
                Assert.Equal(masters, CharacterMaster.readOnlyInstancesList.Count);
            }
            finally { CoreRun.End(); }
        }

        [Fact]
        public void AllyCastMakesTheAllyFireTheGivenSlot()
        {
            CoreRun.Start();
            try
            {
                var ally = CoreRun.Ally("rinnegan");
                // Printed gathers output from the command and the ten frames after it, so both the
                // count line and the per-ally cast line are caught.
                var printed = TheGame.Printed(() => { TheGame.Run("allavo_ally_cast primary here"); TheGame.Frames(10); });
                Assert.Contains("allavo_ally_cast: 1 ally(s) cast their Primary", printed);
                Assert.Contains("allavo_ally_cast: SasukeRinneganBody Primary cast", printed);
                // The Weapon machine's Cast state with the primary as activator shows the skill
                // really fired. Vector3.zero is the sender's feet because Start puts the player at
                // the origin; a squared gap under 1e-6 allows about 0.001 between the unit
                // directions.
                var state = EntityStateMachine.FindByCustomName(ally.gameObject, "Weapon").state as ExamplePlugin.Cast;
                Assert.NotNull(state);
                Assert.Same(ally.skillLocator.primary, state.activatorSkillSlot);
                // "here": aimed at the sender's feet
                Assert.True(((Vector3.zero - ally.inputBank.aimOrigin).normalized - ally.inputBank.aimDirection).sqrMagnitude < 1e-6f);
                // a slot word it doesn't know: the usage line, nobody casts
                Assert.Contains("allavo_ally_cast primary|secondary|utility|special [here]", TheGame.Run("allavo_ally_cast jump"));
                Assert.Single(ally.GetComponents<AllyCast>());
            }
            finally { CoreRun.End(); }
        }

        [Fact]
        public void NetWatchTestWarnsOnceItsGraceTimeIsOver()
        {
            CoreRun.Start();
            try
            {
                // With a 2 s grace, 1.5 s in prints nothing and 2.5 s in prints the warning; the
                // first printed also holds the command's own output.
                var printed = TheGame.Run("allavo_netwatch_test");
                printed += TheGame.Printed(() => TheGame.Wait(1.5f));
                Assert.DoesNotContain("[NetWatch]", printed);
                printed = TheGame.Printed(() => TheGame.Wait(1f));
                Assert.Contains("[NetWatch] Player's NetWatchTest (QuaneniaNarutoSixPathsBody) was activated, but the server's Weapon machine never entered AllavoNetWatch in 2 s", printed);
            }
            finally { CoreRun.End(); }
        }

        [Fact]
        public void NetWatchSettlesAModSkillWhoseStateReachedTheServer()
        {
            var player = CoreRun.Start();
            try
            {
                var printed = TheGame.Printed(() =>
                {
                    // A mod skill whose state reaches the server passes 3 s, beyond the 2 s grace,
                    // with no warning.
                    Assert.True(player.skillLocator.primary.ExecuteIfReady());
                    TheGame.Wait(3f);
                });
                Assert.DoesNotContain("[NetWatch]", printed);
                // the run's summary counts it as reached
                Assert.Contains("[NetWatch] run over: 1 mod skills reached the server, 0 did not", TheGame.Run("run_end"));
            }
            finally { CoreRun.End(); }
        }
    }

    [Collection("Game")]
    public class CoreComboTests
    {
        // The body's half of the combo, as the StartMessage carried it: its side, the partner, the player's aim point.
        static void Half(CharacterBody body, CharacterBody partner, AllavoCombo combo)
        {
            // The as cast gives null when the Body machine holds another state, and IsType then
            // fails on that null; the expected type follows the body's side, CoreHalfA for
            // combo.a.
            var half = CoreRun.BodyState(body) as CoreHalf;
            Assert.IsType(Allavo.Is(body, combo.a) ? typeof(CoreHalfA) : typeof(CoreHalfB), half);
            Assert.Same(combo, half.combo);
            // 15 straight ahead of the player at the origin facing +z; the exact Equals is used,
            // as for forward.
            Assert.Equal(new Vector3(0f, 0f, 15f), half.target);
            Assert.Equal(Vector3.forward, half.forward);
            Assert.Equal(AllavoCombos.IndexOf(combo), half.comboIndex);
            Assert.Equal(partner.GetComponent<NetworkIdentity>().netId, half.partnerId);
            Assert.Equal(Allavo.Is(body, combo.a), half.isFirst);
            Assert.True(body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
        }

        /// <summary>
        /// Only the player presses; the ally's half comes from its own answer within the window,
        /// and half a second is enough for both to start.
        /// </summary>
        [Fact]
        public void ComboKeyAndTheAllysAnswerWithinTheWindowStartBothHalves()
        {
            var player = CoreRun.Start(Allavo.Zabuza);
            CoreRun.CombosEnabled = true;
            try
            {
                var ally = CoreRun.Ally("haku");
                var combo = AllavoCombos.For(Allavo.Zabuza, Allavo.Haku);
                var printed = TheGame.Run("press C");
                printed += TheGame.Printed(() => TheGame.Wait(0.5f));
                Assert.Contains(combo.id + ": ", printed);
                Half(player, ally, combo);
                Half(ally, player, combo);
            }
            finally { CoreRun.CombosEnabled = false; CoreRun.End(); }
        }

        [Fact]
        public void APairThatCombinedWaitsForTheNextStage()
        {
            var player = CoreRun.Start(Allavo.Zabuza);
            CoreRun.CombosEnabled = true;
            try
            {
                var ally = CoreRun.Ally("haku");
                TheGame.Run("press C");
                TheGame.Wait(0.5f);
                Assert.IsType<CoreHalfA>(CoreRun.BodyState(player));
                // Waiting the combo's duration ends the player's half; the press right after shows
                // the pair can't combine again on this stage.
                TheGame.Wait(AllavoCombos.For(Allavo.Zabuza, Allavo.Haku).duration);
                Assert.False(CoreRun.InCombo(player));
                TheGame.Run("press C");
                TheGame.Wait(0.5f);
                Assert.False(CoreRun.InCombo(player));

                (player, ally) = CoreRun.NextStage(ally);
                TheGame.Run("press C");
                TheGame.Wait(0.5f);
                Assert.IsType<CoreHalfA>(CoreRun.BodyState(player));
                Assert.IsType<CoreHalfB>(CoreRun.BodyState(ally));
            }
            finally { CoreRun.CombosEnabled = false; CoreRun.End(); CoreRun.Dismiss(); }
        }

        [Fact]
        public void DPadDownPressesLikeTheComboKey()
        {
            var player = CoreRun.Start(Allavo.Zabuza);
            // Joysticks are noted before the pad command so the finally removes only those it
            // added, and later tests get the user's controllers as they were.
            var controllers = StandIn.Game.user.inputPlayer.controllers;
            var joysticks = controllers.Joysticks.ToList();
            CoreRun.CombosEnabled = true;
            try
            {
                var ally = CoreRun.Ally("haku");
                TheGame.Run("pad 21");
                TheGame.Wait(0.5f);
                Assert.True(CoreRun.InCombo(player));
                Assert.True(CoreRun.InCombo(ally));
            }
            finally
            {
                CoreRun.CombosEnabled = false;
                CoreRun.End();
                foreach (var added in controllers.Joysticks.Except(joysticks).ToList()) controllers.RemoveController(added);
            }
        }

        [Fact]
        public void ComboKeyDoesNothingWhileCombosAreOff()
        {
            // combosEnabled is left alone here; the test relies on it being false, as every combo
            // test leaves it.
            var player = CoreRun.Start(Allavo.Zabuza);
            try
            {
                CoreRun.Ally("haku");
                TheGame.Run("press C");
                TheGame.Wait(0.5f);
                Assert.False(CoreRun.InCombo(player));
            }
            finally { CoreRun.End(); }
        }

        [Fact]
        public void LoneOrLatePressesStartNothingUntilAllavoResetClearsTheWait()
        {
            var player = CoreRun.Start(Allavo.Zabuza);
            CoreRun.CombosEnabled = true;
            try
            {
                // alone: the window runs out unanswered
                TheGame.Run("press C");
                // The test treats 1.2 s as past the window; were the window longer than that, the
                // ally's press below could answer it and the asserts would fail.
                TheGame.Wait(1.2f);
                // the partner's press comes after the window: it waits for an answer of its own
                var ally = CoreRun.Ally("haku");
                // The ally's press arrives as a PressMessage to the server, the path a client's
                // input takes.
                CoreRun.RemotePress(ally);
                TheGame.Wait(0.2f);
                // and the player, whose window ran out, waits out the lockout
                TheGame.Run("press C");
                TheGame.Wait(0.5f);
                Assert.False(CoreRun.InCombo(player));
                Assert.False(CoreRun.InCombo(ally));

                // With both waits cleared, one press of the player's starts both halves, as in the
                // first combo test.
                Assert.Contains("allavo_reset: done", TheGame.Run("allavo_reset"));
                TheGame.Run("press C");
                TheGame.Wait(0.5f);
                Assert.True(CoreRun.InCombo(player));
                Assert.True(CoreRun.InCombo(ally));
            }
            finally { CoreRun.CombosEnabled = false; CoreRun.End(); }
        }
    }

    [Collection("Game")]
    public class CoreGiftTests
    {
        [Fact]
        public void ReceiveGiftsChoiceReachesTheServerAndReceivesAnswersByIt()
        {
            // receiveGifts is shared config, so the finally sets it back to true whatever happens.
            AllavoPlugin.receiveGifts.Value = false;
            try
            {
                // the run's start sends the choice
                var player = CoreRun.Start();
                var ally = CoreRun.Ally("rinnegan");
                Assert.False(AllavoGifts.Receives(ally, player));
                Assert.True(AllavoGifts.Receives(player, ally));
                Assert.DoesNotContain(player, AllavoGifts.Receivers(ally));
                // a new body of the player's sends it again
                AllavoPlugin.receiveGifts.Value = true;
                // The respawned body sends the now-true choice; two frames pass before the checks,
                // and the player doesn't count as receiving from itself.
                player = player.master.Respawn(Vector3.zero, Quaternion.identity);
                TheGame.Frames(2);
                Assert.True(AllavoGifts.Receives(ally, player));
                Assert.Contains(player, AllavoGifts.Receivers(ally));
                Assert.False(AllavoGifts.Receives(player, player));
            }
            finally { AllavoPlugin.receiveGifts.Value = true; CoreRun.End(); }
        }

        [Fact]
        public void GiveMarksTheReceiverWithTheGiversBuffAndRenewsIt()
        {
            var player = CoreRun.Start();
            try
            {
                var ally = CoreRun.Ally("rinnegan");
                var buff = AllavoGifts.BuffOf(Allavo.NarutoSixPaths);
                Assert.NotEqual(BuffIndex.None, buff.buffIndex);
                // The ally gets the giver's character buff, BuffOf(NarutoSixPaths), and one
                // AllavoThread shows within 0.2 s; the player gets no buff from the ally.
                AllavoGifts.Give(player, ally, 5f);
                Assert.True(ally.HasBuff(buff));
                Assert.False(player.HasBuff(AllavoGifts.BuffOf(Allavo.SasukeRinnegan)));
                Assert.Single(CoreRun.Seen("AllavoThread", 0.2f));
                // again: one mark, its timer renewed
                TheGame.Wait(3f);
                // Gives at 0 s and 3 s, check at 6 s: unrenewed, the first 5 s mark would have
                // ended at 5 s, so a count of 1 at 6 s shows one mark renewed, not a second added.
                AllavoGifts.Give(player, ally, 5f);
                TheGame.Wait(3f);
                Assert.Equal(1, ally.GetBuffCount(buff));
                AllavoGifts.Mark(ally, Allavo.SasukeRinnegan, 0f);
                Assert.False(ally.HasBuff(AllavoGifts.BuffOf(Allavo.SasukeRinnegan)));
            }
            finally { CoreRun.End(); }
        }
    }

    [Collection("Game")]
    public class CoreFeelTests
    {
        [Fact]
        public void PartnersNearbyMeetOnceAStageWithAThreadEachWay()
        {
            // pairHalves is static, so the finally turns it back off;
            // PartnersDoNotMeetWhilePairHalvesIsOff relies on that.
            Allavo.pairHalves = true;
            try
            {
                var player = CoreRun.Start();
                var ally = CoreRun.Ally("rinnegan");
                var threads = CoreRun.Seen("AllavoThread", 0.6f);
                Assert.Equal(2, threads.Count);
                // met: no more this stage
                var more = CoreRun.Seen("AllavoThread", 2f);
                // The first two threads may still be around during this span, so only threads not
                // seen before count.
                more.ExceptWith(threads);
                Assert.Empty(more);
                // the next stage, they meet again
                CoreRun.NextStage(ally);
                Assert.Equal(2, CoreRun.Seen("AllavoThread", 0.6f).Count);
            }
            finally { Allavo.pairHalves = false; CoreRun.End(); CoreRun.Dismiss(); }
        }

        [Fact]
        public void PartnersDoNotMeetWhilePairHalvesIsOff()
        {
            CoreRun.Start();
            try
            {
                CoreRun.Ally("rinnegan");
                Assert.Empty(CoreRun.Seen("AllavoThread", 1f));
            }
            finally { CoreRun.End(); }
        }
    }

    [Collection("Game")]
    public class CoreTeamUpTests
    {
        /// <summary>
        /// Registered once, in the static constructor, though xUnit makes a new instance per test;
        /// each test clears the shared list first so earlier reactions don't count.
        /// </summary>
        static readonly List<AllavoReactions.Reaction> reactions = new List<AllavoReactions.Reaction>();
        static CoreTeamUpTests() => AllavoReactions.On(AllavoReactions.IceDragon, reactions.Add);

        [Fact]
        public void TouchOnABondedPartnersMarkIsApprovedAndRunsTheHandlers()
        {
            var player = CoreRun.Start(Allavo.Zabuza);
            var hud = new GameObject("HUDSimple").AddComponent<HUD>();
            var mirror = new GameObject("Mirror");
            try
            {
                var ally = CoreRun.Ally("haku");
                reactions.Clear();
                mirror.transform.position = new Vector3(10f, 0f, 0f);
                // The mirror at x = 10 becomes a HakuMirror mark owned by the ally, with reach 5
                // and tag 11. A radius-3 touch counts within 3 + 5 = 8: at x = 19 the gap is 9,
                // out; at x = 17 it is 7, in, with value 1.5 and tags 22 and 11 carried into the
                // reaction.
                AllavoReactions.MarkThing(AllavoReactions.HakuMirror, () => ally.gameObject, mirror.transform, 5f, 11);
                // out of reach: 3 + 5 < 9
                Assert.False(AllavoReactions.Touch(AllavoReactions.ZabuzaDragon, player, new Vector3(19f, 0f, 0f), 3f, 22));
                var printed = TheGame.Printed(() =>
                    Assert.True(AllavoReactions.Touch(AllavoReactions.ZabuzaDragon, player, new Vector3(17f, 0f, 0f), 3f, 22, 1.5f)));
                Assert.Contains("[TeamUp] TeamUp.IceDragon", printed);
                var reaction = Assert.Single(reactions);
                Assert.Same(player, reaction.a);
                Assert.Same(ally, reaction.b);
                Assert.Equal((22u, 11u, 1.5f), (reaction.tagA, reaction.tagB, reaction.value));
                // the pop-up for the player who took part
                Assert.Single(Object.FindObjectsOfType<TeamUpPop>());
                // locked by its tag for the lockout
                Assert.False(AllavoReactions.Touch(AllavoReactions.ZabuzaDragon, player, new Vector3(10f, 0f, 0f), 3f, 22));
                // the wrong way round: Haku's touch on Zabuza's body isn't a team-up
                Assert.False(AllavoReactions.Fire(AllavoReactions.IceDragon, ally, player, Vector3.zero));
                // The locked touch at x = 10 was in reach, so only its tag stopped it; neither it
                // nor the reversed Fire added a reaction.
                Assert.Single(reactions);
            }
            finally { Object.Destroy(mirror); Object.Destroy(hud.gameObject); CoreRun.End(); }
        }

        [Fact]
        public void AClientsRequestIsApprovedOnceByTheServerForTheRightRoles()
        {
            var player = CoreRun.Start(Allavo.Zabuza);
            try
            {
                var ally = CoreRun.Ally("haku");
                reactions.Clear();
                // RemoteTeamUp builds ReactMessage by reflection with its arguments in constructor
                // order, so a constructor change fails here at run time, not at compile time. The
                // reaction is checked with no frame between, so the send is handled at once in
                // this host.
                CoreRun.RemoteTeamUp(AllavoReactions.IceDragon, player, ally, 31, 32);
                Assert.Equal((player, ally, 31u), (Assert.Single(reactions).a, reactions[0].b, reactions[0].tagA));
                // its tags are locked on the server, and Haku doesn't play Zabuza's side
                CoreRun.RemoteTeamUp(AllavoReactions.IceDragon, player, ally, 33, 32);
                CoreRun.RemoteTeamUp(AllavoReactions.IceDragon, ally, player, 34, 35);
                // 33 with 32 is refused for tag 32 alone, 33 being new; 34 and 35 are both new, so
                // only the swapped roles refuse that one.
                Assert.Single(reactions);
            }
            finally { CoreRun.End(); }
        }

        [Fact]
        public void HudQueuesOneCardPerTeamUpARun()
        {
            CoreRun.Start(Allavo.Zabuza);
            var hud = new GameObject("HUDSimple").AddComponent<HUD>();
            try
            {
                CoreRun.Ally("haku");
                // after 2.5 s of calm, one card for IceDragon; a second Haku brings none, nor does the card's end
                Assert.Empty(CoreRun.Seen("AllavoTeamUpCard", 2.2f));
                // The card is expected between 2.2 s and 3.5 s (2.2 + 1.3) after the ally came,
                // around the 2.5 s of calm; the new run below allows the same 3.5 s.
                var cards = CoreRun.Seen("AllavoTeamUpCard", 1.3f);
                Assert.Single(cards);
                CoreRun.Ally("haku");
                // Nine seconds cover the second ally and the card's end: the union still holds one
                // object, and it tests false, so it has been destroyed.
                cards.UnionWith(CoreRun.Seen("AllavoTeamUpCard", 9f));
                Assert.Single(cards);
                Assert.False(cards.Single());
                // a new run tells it again
                CoreRun.Start(Allavo.Zabuza);
                // Start begins the new run without End; the finally destroys hud only if it still
                // tests true, as a destroyed Unity object tests false.
                hud = new GameObject("HUDSimple").AddComponent<HUD>();
                CoreRun.Ally("haku");
                Assert.Single(CoreRun.Seen("AllavoTeamUpCard", 3.5f));
            }
            finally { if (hud) Object.Destroy(hud.gameObject); CoreRun.End(); }
        }
    }

    [Collection("Game")]
    public class CoreMarkTests
    {
        /// <summary>
        /// Long stun is asked for by the mod's longStun damage type added to the hit.
        /// </summary>
        static DamageInfo Hit(CharacterBody by, float damage, bool longStun)
        {
            var info = new DamageInfo { damage = damage, attacker = by.gameObject, position = by.corePosition };
            if (longStun) info.AddModdedDamageType(AllavoMarks.longStun);
            return info;
        }

        // The stun the hit left waiting for the victim's Body machine, if any.
        static StunState StunAfter(CharacterBody victim, DamageInfo hit)
        {
            // The machine is found before the damage and nextState read after: TakeDamage leaves
            // the stun pending, and the machine enters it on a later frame, which is why the test
            // waits two frames before seeing StunState.
            var machine = EntityStateMachine.FindByCustomName(victim.gameObject, "Body");
            victim.healthComponent.TakeDamage(hit);
            return machine.nextState as StunState;
        }

        [Fact]
        public void LongStunDamageStunsALivingVictimForTwoSeconds()
        {
            var player = CoreRun.Start();
            try
            {
                var ally = CoreRun.Ally("rinnegan");
                Assert.Null(StunAfter(ally, Hit(player, 1f, false)));
                Assert.Equal(AllavoMarks.longStunDuration, StunAfter(ally, Hit(player, 1f, true)).stunDuration);
                TheGame.Frames(2);
                Assert.IsType<StunState>(CoreRun.BodyState(ally));
                // a blow that kills stuns nobody
                Assert.Null(StunAfter(CoreRun.Ally("sixpaths"), Hit(player, 100000f, true)));
            }
            finally { CoreRun.End(); }
        }

        [Fact]
        public void RechargeReachesTheSkillOfTheBodyWithAuthority()
        {
            var player = CoreRun.Start();
            try
            {
                // The cast leaves stock at 0; a Special recharge of 100 leaves it there and a
                // Primary one brings it back to 1, so Recharge picks the skill by slot.
                var skill = player.skillLocator.primary;
                Assert.True(skill.ExecuteIfReady());
                Assert.Equal(0, skill.stock);
                // another slot's recharge doesn't reach it
                AllavoKit.Recharge(player, SkillSlot.Special, 100f);
                Assert.Equal(0, skill.stock);
                AllavoKit.Recharge(player, SkillSlot.Primary, 100f);
                Assert.Equal(1, skill.stock);
            }
            finally { CoreRun.End(); }
        }
    }

    [Collection("Game")]
    public class CoreProfileTests
    {
        [Fact]
        public void OldBodyNamesInASavedProfileAreRenamed()
        {
            // Only whole names are renamed: HakuBody and ZabuzaBody, the preference Haku and Haku
            // between the dots in stats get the prefix, while MyHakuBody, which merely contains
            // HakuBody, stays.
            var old = XDocument.Parse("<UserProfile><name>P</name><survivorPreference>Haku</survivorPreference>"
                + "<loadout>HakuBody:1 ZabuzaBody:2 MyHakuBody:3</loadout><stats>Eclipse.Haku.4</stats></UserProfile>");
            var profile = XmlUtility.FromXml(old);
            Assert.Equal("QuaneniaHaku", profile.survivorPreference);
            Assert.Equal("QuaneniaHakuBody:1 QuaneniaZabuzaBody:2 MyHakuBody:3", profile.values["loadout"]);
            Assert.Equal("Eclipse.QuaneniaHaku.4", profile.values["stats"]);
            // our name already there: the old one stays
            var both = XDocument.Parse("<UserProfile><name>P</name><loadout>HakuBody:1 QuaneniaHakuBody:2</loadout></UserProfile>");
            // With the prefixed name already present, the old HakuBody is left alone rather than
            // made into a second copy.
            Assert.Equal("HakuBody:1 QuaneniaHakuBody:2", XmlUtility.FromXml(both).values["loadout"]);
        }
    }
}
