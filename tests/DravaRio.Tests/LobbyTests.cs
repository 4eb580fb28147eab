// Character select and HUD: the ALLAVO button and panel, skill rows, the tutorial scroll, Survariants
// variants, the Allavo expansion and the rival's guard bar, through the plug-in as the game runs it.
using System.Linq;
using DravaRio;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace DravaRio.Tests
{
    /// <summary>
    /// Tests in the shared "Game" collection run one at a time against the single running game, so
    /// each test puts back, in its finally block, the panel, settings or run it changed before the
    /// next test starts.
    /// </summary>
    [Collection("Game")]
    public class LobbyPanelTests
    {
        // The local player's event system, the one the pad drives.
        static MPEventSystem Events => LocalUserManager.GetFirstLocalUser().eventSystem;

        // The object of that name under root (inactive ones included), else null.
        internal static Transform Part(Transform root, string name) =>
            root.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name);

        /// <summary>
        /// Gives the TextMeshPro text of the named part under root, or null when either the part or
        /// its text component is missing, so an assertion fails on the value instead of throwing.
        /// </summary>
        static string TextOf(Transform root, string name) => Part(root, name)?.GetComponent<TMP_Text>()?.text;

        // The lobby with NarutoSixPaths chosen and its ALLAVO button made.
        internal static (CharacterSelectController select, GameObject button) Lobby()
        {
            // A fresh lobby with the character chosen; Part searches inactive children too, so a
            // button that exists but is hidden is still returned.
            TheGame.Scene("lobby");
            TheGame.Run("choose NarutoSixPathsBody");
            var select = Object.FindObjectOfType<CharacterSelectController>();
            var button = Part(select.transform, "AllavoButton");
            // Unity's bool conversion turns a missing or destroyed button into a plain null for
            // the caller.
            return (select, button ? button.gameObject : null);
        }

        /// <summary>
        /// Gives the current text of the shown gift's first item, or "Coming soon" when the book
        /// shows no gift for that giver; the panel's GiftName text is compared against this.
        /// </summary>
        static string GiftName(string giver) => AllavoBook.ShownGift(giver, out var gift) ? gift.Item1.Now : "Coming soon";

        /// <summary>
        /// GameObject.Find returns only active objects, so a closed panel reads as null; the tests
        /// use this both to reach the panel and to check that it has closed.
        /// </summary>
        internal static Transform Panel() => GameObject.Find("AllavoHelp")?.transform;

        [Fact]
        public void TheAllavoButtonOpensThePanelOfGifts()
        {
            var (select, button) = Lobby();
            Assert.NotNull(select.GetComponent<AllavoLobby>());
            Assert.NotNull(button);
            Assert.True(button.activeInHierarchy);
            var ready = (RectTransform)select.readyButton.transform;
            var rect = (RectTransform)button.transform;
            // The button must sit to the right of the ready button with a 10-unit gap. For
            // example, ready at x 100 with width 200 puts the button at 310, compared to three
            // decimal places.
            Assert.Equal(ready.anchoredPosition.x + ready.rect.width + 10f, rect.anchoredPosition.x, 3);
            Assert.Contains("ALLAVO", button.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text));

            // Clicking the button toggles the panel, and the second click in finally closes it
            // again.
            TheGame.Run("click AllavoButton");
            var panel = Panel();
            Assert.NotNull(panel);
            try
            {
                // One row per released giver, NarutoSixPaths' own first; its gift is the one shown.
                var rows = panel.GetComponentsInChildren<AllavoRow>().Select(r => r.name).ToList();
                // Givers keep the order of Allavo.characters, filtered to those with an entry in
                // AllavoBook.gifts, so a character without a gift entry has no row.
                var givers = Allavo.characters.Where(c => AllavoBook.gifts.ContainsKey(c)).ToList();
                Assert.Equal(givers.Count, rows.Count);
                Assert.Equal("Row " + Allavo.NarutoSixPaths, rows[0]);
                Assert.Equal(GiftName(Allavo.NarutoSixPaths), TextOf(panel, "GiftName"));
                // Selecting another giver's row shows that giver's gift.
                var other = givers.First(g => g != Allavo.NarutoSixPaths && GiftName(g) != GiftName(Allavo.NarutoSixPaths));
                // Sends a select event straight to the row through the local event system, as a
                // pad or pointer selection would, without clicking it.
                ExecuteEvents.Execute(Part(panel, "Row " + other).gameObject, new BaseEventData(Events), ExecuteEvents.selectHandler);
                // One frame lets the panel redraw its gift text before the text is read.
                TheGame.Frames(1);
                Assert.Equal(GiftName(other), TextOf(panel, "GiftName"));
            }
            finally { TheGame.Run("click AllavoButton"); }
            // Read after the finally block's click, so it checks that the toggle really closed the
            // panel.
            Assert.Null(Panel());
        }

        [Fact]
        public void WithoutASurvivorTheButtonHidesAndThePanelCloses()
        {
            var (select, button) = Lobby();
            TheGame.Run("click AllavoButton");
            Assert.NotNull(Panel());
            // Clearing the chosen survivor stands for a lobby where nobody is chosen; two frames
            // are given for the change to take effect.
            select.currentSurvivorDef = null;
            TheGame.Frames(2);
            Assert.Null(Panel());
            // Checks activeSelf rather than activeInHierarchy, so the button itself must be
            // switched off, not just hidden by a parent.
            Assert.False(button.activeSelf);
            TheGame.Run("choose NarutoSixPathsBody");
            // Choosing again in the same lobby brings the button back, with no new scene.
            Assert.True(button.activeSelf);
        }

        [Fact]
        public void TheGiftSwitchAndShowTutorialAct()
        {
            Lobby();
            TheGame.Run("click AllavoButton");
            // The starting value is kept so finally can undo the switch.
            bool before = AllavoPlugin.receiveGifts.Value;
            try
            {
                // The switch flips the setting, and the host (this machine) notes the choice.
                string printed = TheGame.Run("click GiftSwitch");
                Assert.Equal(!before, AllavoPlugin.receiveGifts.Value);
                // The config stores the bool in lowercase; for example, before true gives "False"
                // from ToString, saved as "false".
                Assert.Equal((!before).ToString().ToLowerInvariant(), TheGame.Cfg()["Allavo.Receive gifts"]);
                // Both texts follow the new value: starting from true, the setting turns off, so
                // the printout says "refuses the gifts" and the switch reads NO GIFTS.
                Assert.Contains(before ? "refuses the gifts" : "takes the gifts", printed);
                Assert.Equal(before ? "NO GIFTS" : "RECEIVING GIFTS", TextOf(Panel(), "SwitchText"));
                // SHOW TUTORIAL marks the character's scroll as unseen, so it unrolls at the next run.
                TheGame.Run("click Tutorial");
                // Scroll entries are saved as id=revision, and SHOW TUTORIAL writes 0 for the
                // chosen character.
                Assert.Contains(Allavo.NarutoSixPaths + "=0", TheGame.Cfg()["Tutorial.Scrolls seen"]);
                Assert.Equal("SHOWS AT RUN START", TextOf(Panel(), "TutorialText"));
            }
            finally
            {
                // Flips back only if the setting really changed, so a click that failed is not
                // turned into the opposite change.
                if (AllavoPlugin.receiveGifts.Value != before) TheGame.Run("click GiftSwitch");
                TheGame.Run("click AllavoButton");
            }
        }

        [Fact]
        public void ThePadOpensAndClosesThePanelAndGetsItsInputBack()
        {
            var (select, _) = Lobby();
            // A standalone gamepad input event stands for the stage's own pad handling. The test
            // checks that it is disabled while the panel is open and enabled again after the panel
            // closes.
            var stageEvent = new GameObject("StageEvent").AddComponent<HGGamepadInputEvent>();
            try
            {
                // The ready button is selected first, so the test can check that selection returns
                // to it after closing.
                Events.SetSelectedGameObject(select.readyButton.gameObject);
                TheGame.Run("pad action 6");
                Assert.NotNull(Panel());
                Assert.False(stageEvent.enabled);
                // Opening by pad moves the pad selection onto the first row, the chosen
                // character's.
                Assert.Equal("Row " + Allavo.NarutoSixPaths, Events.currentSelectedGameObject.name);
                TheGame.Run("pad action 15");
                Assert.Null(Panel());
                // The panel is gone at once, but the input handler and the selection are only
                // checked after two more frames.
                TheGame.Frames(2);
                Assert.True(stageEvent.enabled);
                Assert.Same(select.readyButton.gameObject, Events.currentSelectedGameObject);
            }
            finally
            {
                // The pad actions leave the event system in gamepad mode; resetting it and
                // clearing the selection keeps later tests from starting in that state.
                Events.currentInputSource = MPEventSystem.InputSource.MouseAndKeyboard;
                Events.SetSelectedGameObject(null);
                // Clicks only while the panel is still open, since the button toggles it.
                if (Panel()) TheGame.Run("click AllavoButton");
            }
        }
    }

    [Collection("Game")]
    public class LobbySkillRowTests
    {
        /// <summary>
        /// The registered provider reads this each time it is called: true yields one row, false
        /// none. The registration stays in place after the test but adds nothing once this is
        /// false.
        /// </summary>
        static bool showing;

        [Fact]
        public void ARegisteredRowJoinsTheChosenSurvivorsStrips()
        {
            // A sibling's extra row for NarutoSixPaths, shown while the strips sit in a scroll view (ScrollableLobbyUI).
            AllavoSkillList.Register(Allavo.OwnNamePrefix + Allavo.NarutoSixPaths, () => showing
                ? new[] { AllavoSkillList.Key(null, "TEST_ROW_NAME", "TEST_ROW_DESCRIPTION", Color.red, "F") }
                : new AllavoSkillList.Row[0]);
            showing = true;
            try
            {
                TheGame.Scene("lobby");
                var select = Object.FindObjectOfType<CharacterSelectController>();
                TheGame.Run("choose NarutoSixPathsBody");
                var strips = select.skillStripAllocator.elements;
                // The expected strip count without the extra row is one per GenericSkill component
                // on the character's body prefab.
                int skills = Allavo.OwnBodyPrefab(Allavo.NarutoSixPaths).GetComponents<GenericSkill>().Length;
                // Outside a scroll view no row is added.
                select.RebuildLocal();
                Assert.Equal(skills, strips.Count);
                // A ScrollRect on the select controller's object stands for the scroll view
                // ScrollableLobbyUI puts the strips in.
                select.gameObject.AddComponent<UnityEngine.UI.ScrollRect>();
                select.RebuildLocal();
                Assert.Equal(skills + 1, strips.Count);
                // The registered row is appended after every skill strip, so it sits at index
                // skills.
                var row = strips[skills];
                Assert.True(row.gameObject.activeSelf);
                var name = row.Find("Inner/SkillDescriptionPanel/SkillName").GetComponent<TMP_Text>();
                // The key is appended after the name in brackets, in white at 80% size, while the
                // row's colour applies to the text as a whole.
                Assert.Equal("TEST_ROW_NAME <color=#FFFFFF><size=80%>[F]</size></color>", name.text);
                Assert.Equal(Color.red, name.color);
                Assert.Equal("TEST_ROW_DESCRIPTION", row.Find("Inner/SkillDescriptionPanel/SkillDescription").GetComponent<TMP_Text>().text);
                // The game's next rebuild gives the same strips, not one more row.
                select.RebuildLocal();
                // Another rebuild reuses the strips instead of appending the row a second time.
                Assert.Equal(skills + 1, select.skillStripAllocator.elements.Count);
            }
            finally { showing = false; }
        }
    }

    [Collection("Game")]
    public class LobbyExpansionTests
    {
        /// <summary>
        /// Picks the ballot whose network identity is the local player's; First throws when no such
        /// ballot exists, for example outside a lobby.
        /// </summary>
        static PreGameRuleVoteController LocalBallot() =>
            PreGameRuleVoteController.instancesList.First(b => b.networkUserNetworkIdentity && b.networkUserNetworkIdentity.isLocalPlayer);

        [Fact]
        public void AllavoIsTheLastExpansionAndOffByDefault()
        {
            var expansions = RoR2.ExpansionManagement.ExpansionCatalog.expansionDefs;
            Assert.True(expansions.Count > 1);
            // The Allavo expansion is checked by reference against the last entry of the catalog.
            Assert.Same(AllavoExpansion.def, expansions[expansions.Count - 1]);
            var rule = AllavoExpansion.def.enabledChoice.ruleDef;
            Assert.Equal("Off", rule.defaultChoice.localName);
            // Its Off choice borrows the game's first expansion's Off icon.
            Assert.Same(expansions[0].disabledIconSprite, rule.defaultChoice.sprite);
            // A new RuleBook holds only default choices, so Off there means the expansion starts
            // disabled.
            Assert.False(new RuleBook().IsExpansionEnabled(AllavoExpansion.def));
        }

        [Fact]
        public void TheLocalVoteIsSavedAndCastAgainInTheNextLobby()
        {
            var on = AllavoExpansion.def.enabledChoice;
            var off = on.ruleDef.defaultChoice;
            TheGame.Scene("lobby");
            try
            {
                // Voting On through the local ballot saves "true" and opens the beta notice
                // dialog.
                LocalBallot().SetVote(on.ruleDef.globalIndex, on.localIndex);
                Assert.Equal("true", TheGame.Cfg()["Allavo.Expansion on"]);
                Assert.Contains(SimpleDialogBox.instancesList, d => d && d.headerToken.token == "QUANENIA_ALLAVO_EXPANSION_BETA_TITLE");
                // The next lobby's ballot gets the saved On vote, and the config is not written again.
                var written = System.IO.File.GetLastWriteTimeUtc(TheGame.ConfigFile("com.Quanenia.DravaRio.cfg"));
                TheGame.Scene("lobby");
                Assert.True(LocalBallot().IsChoiceVoted(on));
                Assert.Equal(written, System.IO.File.GetLastWriteTimeUtc(TheGame.ConfigFile("com.Quanenia.DravaRio.cfg")));
                // The rule book built from the votes enables the expansion, so the restored vote
                // counts.
                Assert.True(PreGameRuleVoteController.CreateRuleBookFromVotes().IsExpansionEnabled(AllavoExpansion.def));
                // Another player's vote is not this player's setting.
                var other = new GameObject("OtherBallot").AddComponent<PreGameRuleVoteController>();
                // A NetworkIdentity made here is not the local player's, so this ballot counts as
                // another player's.
                other.networkUserNetworkIdentity = new GameObject("OtherUser").AddComponent<UnityEngine.Networking.NetworkIdentity>();
                other.networkUserNetworkIdentity.gameObject.AddComponent<NetworkUser>();
                other.SetVote(off.ruleDef.globalIndex, off.localIndex);
                // The other player's Off vote leaves the saved setting at "true".
                Assert.Equal("true", TheGame.Cfg()["Allavo.Expansion on"]);
                // Voting Off is saved too.
                LocalBallot().SetVote(off.ruleDef.globalIndex, off.localIndex);
                Assert.Equal("false", TheGame.Cfg()["Allavo.Expansion on"]);
            }
            finally
            {
                // Votes Off to put back both the default choice and the saved setting.
                LocalBallot().SetVote(off.ruleDef.globalIndex, off.localIndex);
                // Loops over a copy, so destroying dialogs cannot disturb the loop;
                // DestroyImmediate removes them before the next test.
                foreach (var dialog in SimpleDialogBox.instancesList.ToArray()) if (dialog) Object.DestroyImmediate(dialog.gameObject);
                // Leaving for the title scene ends the lobby.
                TheGame.Scene("title");
            }
        }
    }

    [Collection("Game")]
    public class LobbyTutorialTests
    {
        /// <summary>
        /// BepInEx's Bind returns the existing entry when this section and key are already bound,
        /// so this reads and writes the plug-in's own setting.
        /// </summary>
        static BepInEx.Configuration.ConfigEntry<bool> ShowFirstTime =>
            AllavoPlugin.instance.Config.Bind("Tutorial", "Show the scroll the first time", true, "");

        // A run on the valley as NarutoSixPaths, with the player's HUD.
        static HUD Run()
        {
            TheGame.StartRun("zfinalvalley");
            // A HUD is added by hand so the run has a player HUD for the scroll.
            return new GameObject("HUDSimple").AddComponent<HUD>();
        }

        static void End(HUD hud)
        {
            // The Unity null check skips a HUD that is already destroyed; run_end then ends the
            // run.
            if (hud) Object.Destroy(hud.gameObject);
            TheGame.Run("run_end");
        }

        [Fact]
        public void TheKeyTogglesTheScrollAndXStampsTheForm()
        {
            bool was = ShowFirstTime.Value;
            // With first-time display off, any scroll that appears here comes from the key, not
            // from the start of the run.
            ShowFirstTime.Value = false;
            var hud = Run();
            try
            {
                // Two seconds with no scroll show that nothing unrolls by itself.
                TheGame.Wait(2f);
                Assert.Null(Object.FindObjectOfType<AllavoScroll>());
                // Not while the player's UI has a selection (typing).
                var field = new GameObject("ChatBox");
                // A selected object in the player's event system counts as typing, so F1 must be
                // ignored while it lasts.
                StandIn.Game.user.eventSystem.SetSelectedGameObject(field);
                TheGame.Run("press F1");
                StandIn.Game.user.eventSystem.SetSelectedGameObject(null);
                Object.Destroy(field);
                Assert.Null(Object.FindObjectOfType<AllavoScroll>());
                TheGame.Run("press F1");
                var scroll = Object.FindObjectOfType<AllavoScroll>();
                Assert.NotNull(scroll);
                Assert.True(scroll.IsOpen);
                // Searches inactive children too, because the seal starts hidden.
                var seal = scroll.transform.GetComponentsInChildren<Transform>(true).First(t => t.name == "Row Form").Find("Seal");
                Assert.False(seal.gameObject.activeSelf);
                TheGame.Run("press X");
                Assert.True(seal.gameObject.activeSelf);
                // F1 closes the open scroll; the scroll object stays, and only IsOpen changes.
                TheGame.Run("press F1");
                Assert.False(scroll.IsOpen);
            }
            finally { End(hud); ShowFirstTime.Value = was; }
        }

        [Fact]
        public void AnOlderPageUnrollsByItselfOncePerRun()
        {
            // SHOW TUTORIAL in the lobby makes the saved revision older than the page.
            LobbyPanelTests.Lobby();
            TheGame.Run("click AllavoButton");
            // Sets the saved entry to 0 before the run begins.
            TheGame.Run("click Tutorial");
            var hud = Run();
            try
            {
                TheGame.Wait(3f);
                var scroll = Object.FindObjectOfType<AllavoScroll>();
                Assert.NotNull(scroll);
                Assert.True(scroll.IsOpen);
                // The auto-unroll moves the saved entry from 0 to 1.
                Assert.Contains(Allavo.NarutoSixPaths + "=1", TheGame.Cfg()["Tutorial.Scrolls seen"]);
                // Closed, it stays closed this run; the next run's page is current and doesn't unroll.
                TheGame.Run("press F1");
                TheGame.Wait(3f);
                // Every scroll object is checked, so none may have reopened within three seconds.
                Assert.False(Object.FindObjectsOfType<AllavoScroll>().Any(s => s.IsOpen));
                End(hud);
                hud = Run();
                TheGame.Wait(3f);
                // In the next run no scroll object exists at all.
                Assert.Null(Object.FindObjectOfType<AllavoScroll>());
            }
            finally { End(hud); }
        }
    }

    // The two bases the example's pair are forms of (Shippuden Naruto and Sasuke): an own pack the game loads
    // with the others, added before the game boots.
    static class LobbyBasePack
    {
        /// <summary>
        /// The runtime calls Add when the test assembly loads; the handler adds one Provider each
        /// time the game collects content pack providers.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Add() => RoR2.ContentManagement.ContentManager.collectContentPackProviders += add => add(new Provider());

        sealed class Provider : RoR2.ContentManagement.IContentPackProvider
        {
            public string identifier => "com.Quanenia.Bases";
            /// <summary>
            /// There is no static content to load, so the method yields nothing.
            /// </summary>
            public System.Collections.IEnumerator LoadStaticContentAsync(RoR2.ContentManagement.LoadStaticContentAsyncArgs args) { yield break; }
            public System.Collections.IEnumerator GenerateContentPackAsync(RoR2.ContentManagement.GetContentPackAsyncArgs args)
            {
                args.output.identifier = identifier;
                foreach (var id in new[] { Allavo.NarutoShippuden, Allavo.SasukeShippuden })
                {
                    string name = Allavo.OwnNamePrefix + id;
                    var body = Sibling.ExamplePlugin.Prefab(name);
                    // The body needs a CharacterBody whose name token is the upper-cased name plus
                    // "_NAME".
                    body.AddComponent<CharacterBody>().baseNameToken = name.ToUpperInvariant() + "_NAME";
                    var survivor = ScriptableObject.CreateInstance<SurvivorDef>();
                    // The survivor's name drops "Body"; Replace removes every occurrence of it in
                    // the name, not only a trailing one.
                    survivor.cachedName = name.Replace("Body", "");
                    survivor.bodyPrefab = body;
                    survivor.displayNameToken = name.ToUpperInvariant() + "_NAME";
                    // Each Add call appends an array with one element, the body for this id.
                    args.output.bodyPrefabs.Add(new[] { body });
                    args.output.survivorDefs.Add(new[] { survivor });
                }
                yield break;
            }
            public System.Collections.IEnumerator FinalizeAsync(RoR2.ContentManagement.FinalizeAsyncArgs args) { yield break; }
        }
    }

    [Collection("Game")]
    public class LobbyVariantTests
    {
        /// <summary>
        /// Finds the survivor that uses the character's own body prefab.
        /// </summary>
        static SurvivorDef Survivor(string id) => SurvivorCatalog.FindSurvivorDefFromBody(Allavo.OwnBodyPrefab(id));

        [Fact]
        public void ThePairBecomesFormsOfItsBasesWithTheFamilyIcon()
        {
            var naruto = Survivor(Allavo.NarutoShippuden);
            var sixPaths = Survivor(Allavo.NarutoSixPaths);
            var form = Assert.Single(Survariants.SurvivorVariantCatalog.GetVariants(naruto));
            Assert.Same(sixPaths, form.VariantSurvivor);
            Assert.Equal(sixPaths.displayNameToken, form.DisplayName);
            Assert.Equal("QUANENIA_ALLAVO_VARIANT_NARUTOSIXPATHS", form.Description);
            Assert.Same(Survivor(Allavo.SasukeRinnegan), Assert.Single(Survariants.SurvivorVariantCatalog.GetVariants(Survivor(Allavo.SasukeShippuden))).VariantSurvivor);
            // The form is hidden from the survivor bar and the base is not, so only the base
            // appears there.
            Assert.True(sixPaths.hidden);
            Assert.False(naruto.hidden);

            // The survivor bar shows the family picture on the base only.
            var icon = new GameObject("SurvivorIcon").AddComponent<SurvivorIconController>();
            try
            {
                // The raw image is set before survivorDef, so assigning a survivor updates the
                // image.
                icon.survivorIcon = new GameObject("Icon").AddComponent<UnityEngine.UI.RawImage>();
                icon.survivorDef = naruto;
                Assert.Equal("texNarutoFamilyIcon.png", icon.survivorIcon.texture.name);
                icon.survivorDef = sixPaths;
                // A missing texture reads as null, so the check holds both with no texture and
                // with a different one.
                Assert.NotEqual("texNarutoFamilyIcon.png", icon.survivorIcon.texture ? icon.survivorIcon.texture.name : null);

                // Survariants' picker: the base's own row carries its name and its family's description.
                var picker = icon.gameObject.AddComponent<Survariants.SurvivorVariantManager.SurvivorVariantUIMenuController>();
                picker.Open(naruto);
                // Element 0 is the base's own row, before its forms.
                var row = picker.SurvivorVariantAllocator.elements[0];
                Assert.Equal(Language.GetString(naruto.displayNameToken), row.Find("Inner/SkillDescriptionPanel/SkillName").GetComponent<TMP_Text>().text);
                Assert.StartsWith("Shippuden: his Shadow Clones", row.Find("Inner/SkillDescriptionPanel/SkillDescription").GetComponent<TMP_Text>().text);
            }
            finally { Object.Destroy(icon.survivorIcon ? icon.survivorIcon.gameObject : null); Object.Destroy(icon.gameObject); }
        }

        /// <summary>
        /// Holds the form's hidden flag as seen at each SpawnBody call.
        /// </summary>
        static readonly System.Collections.Generic.List<bool> hiddenDuringRespawn = new System.Collections.Generic.List<bool>();
        static bool throwInRespawn;
        /// <summary>
        /// A Harmony prefix that returns void, so SpawnBody still runs after it records the flag.
        /// </summary>
        static void Spawning()
        {
            hiddenDuringRespawn.Add(Survivor(Allavo.NarutoSixPaths).hidden);
            if (throwInRespawn) throw new System.InvalidOperationException("respawn fails");
        }

        [Fact]
        public void MetamorphosisSeesTheFormsOnlyDuringRespawn()
        {
            var harmony = new HarmonyLib.Harmony("tests.lobby.respawn");
            harmony.Patch(HarmonyLib.AccessTools.Method(typeof(CharacterMaster), nameof(CharacterMaster.SpawnBody)),
                prefix: new HarmonyLib.HarmonyMethod(typeof(LobbyVariantTests), nameof(Spawning)));
            var artifact = RoR2Content.Artifacts.randomSurvivorOnRespawnArtifactDef;
            TheGame.Run("run_end");
            TheGame.Scene("zfinalvalley");
            var master = StandIn.Game.user.cachedMaster;
            try
            {
                hiddenDuringRespawn.Clear();
                master.Respawn(Vector3.zero, Quaternion.identity);
                RunArtifactManager.instance.SetArtifactEnabledServer(artifact, true);
                master.Respawn(Vector3.zero, Quaternion.identity);
                // Without the artifact the form stays hidden during respawn; with it, the form is
                // visible during respawn.
                Assert.Equal(new[] { true, false }, hiddenDuringRespawn);
                // After respawn the form is hidden again.
                Assert.True(Survivor(Allavo.NarutoSixPaths).hidden);
                throwInRespawn = true;
                // When respawn throws from inside SpawnBody, the form was visible at that moment
                // and is hidden again afterwards.
                Assert.Throws<System.InvalidOperationException>(() => master.Respawn(Vector3.zero, Quaternion.identity));
                Assert.False(hiddenDuringRespawn.Last());
                Assert.True(Survivor(Allavo.NarutoSixPaths).hidden);
            }
            finally
            {
                throwInRespawn = false;
                // Removes only the patches made under this test's id.
                harmony.UnpatchAll("tests.lobby.respawn");
                TheGame.Run("run_end");
            }
        }
    }

    [Collection("Game")]
    public class LobbyGuardBarTests
    {
        [Fact]
        public void TheStripShowsARivalsGuardEasedAndHidesWithoutIt()
        {
            TheGame.Run("run_end");
            TheGame.Scene("zfinalvalley");
            // The HUD's boss bar, and a rival fighting as the boss group's member.
            var bar = HUD.readOnlyInstanceList[0].GetComponentInChildren<HUDBossHealthBarController>(true);
            var master = Object.Instantiate(Allavo.OwnMasterPrefab(Allavo.NarutoSixPaths)).GetComponent<CharacterMaster>();
            var group = new GameObject("BossGroup", typeof(CombatSquad), typeof(BossGroup));
            try
            {
                master.SpawnBody(Vector3.zero, Quaternion.identity).gameObject.AddComponent<AllavoRivalBoss>();
                group.GetComponent<CombatSquad>().AddMember(master);
                // After one frame with no guard set, the bar has no guard strip.
                TheGame.Frames(1);
                Assert.Null(bar.container.transform.Find("AllavoGuardBar"));

                TheGame.Run("allavo_rival guard 0.6");
                var strip = bar.container.transform.Find("AllavoGuardBar");
                var fill = (RectTransform)strip.Find("Fill");
                Assert.True(strip.gameObject.activeSelf);
                // A first guard of 0.6 is shown at once: the fill's right anchor sits at 0.6.
                Assert.Equal(0.6f, fill.anchorMax.x, 3);
                // A lower guard is eased toward, not jumped to.
                TheGame.Run("allavo_rival guard 0.2");
                // Right after lowering to 0.2, the fill lies strictly between the two values.
                Assert.InRange(fill.anchorMax.x, 0.2001f, 0.5999f);
                TheGame.Wait(1f);
                // After one second the fill has reached 0.2.
                Assert.Equal(0.2f, fill.anchorMax.x, 3);
                // No guard: no strip.
                TheGame.Run("allavo_rival guard off");
                // Clearing the guard switches the strip off rather than removing it, since its
                // gameObject can still be read.
                Assert.False(strip.gameObject.activeSelf);
            }
            finally
            {
                // Destroys the boss group made for the test before the run is ended.
                Object.Destroy(group);
                TheGame.Run("run_end");
            }
        }
    }
}
