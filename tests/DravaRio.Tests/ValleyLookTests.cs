// The Final Valley's look, sound, water and koi, and its dev commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;

namespace DravaRio.Tests
{
    /// <summary>
    /// Drives the Final Valley inside a running game and checks what its look, sound, water, koi
    /// and fv_ console commands leave in the scene, in the shared materials, in the single
    /// post-process profile and in files under BepInEx. Each test enters the valley with
    /// TheGame.Valley and a mark of "sun" or "moon". It then acts through console commands, frame
    /// steps or waits, and asserts on live objects found by the static lookups at the top of the
    /// class. Every test ends the run in a finally block, so the next one starts outside the
    /// valley. Tests that rewrite the plug-in's config file read it first, then write it back and
    /// re-apply it with fv_look.
    /// </summary>
    [Collection("Game")]
    public class ValleyLookTests
    {
        /// <summary>
        /// Looked up again on each access from the active scene's root objects, so it follows a
        /// freshly loaded valley. First throws when no root is named FinalValley, which fails the
        /// test instead of yielding null.
        /// </summary>
        static GameObject Root => SceneManager.GetActiveScene().GetRootGameObjects().First(g => g.name == "FinalValley");
        /// <summary>
        /// Searches the shared materials of every renderer under Root, inactive ones included, by
        /// exact name. A value asserted through it is the value on the material all those renderers
        /// share.
        /// </summary>
        static Material Material(string name) => Root.GetComponentsInChildren<Renderer>(true).SelectMany(r => r.sharedMaterials).First(m => m.name == name);
        /// <summary>
        /// Single throws unless exactly one PostProcessVolume is in the scene. Settings fetched
        /// from this profile are live objects, so a later assertion on the same grading or fog
        /// reference sees what later commands did.
        /// </summary>
        static PostProcessProfile Profile => UnityEngine.Object.FindObjectsOfType<PostProcessVolume>().Single().sharedProfile;
        /// <summary>
        /// Read anew on every access, so each assertion sees whatever the last fv_ report command
        /// wrote to the file.
        /// </summary>
        static string Dump => File.ReadAllText(Path.Combine(TheGame.Root, "BepInEx", "FinalValley_dump.txt"));

        [Fact]
        public void TheHoursLightTheValleyFromTheLookAndNightSettings()
        {
            try
            {
                // Day values: the sun at 1.15 matches the "Sun intensity = 1.15" line that the
                // config test rewrites, and the storm sky's _Night is 0.
                TheGame.Valley("sun");
                Assert.Equal(1.15f, Sun.intensity, 3);
                Assert.Same(Sun, RenderSettings.sun);
                Assert.Equal(AmbientMode.Trilight, RenderSettings.ambientMode);
                Assert.Equal(0.62f, Material("matValley_ground").GetColor("_Color").r, 3);
                Assert.Equal(0f, Material("matValley_sky_storm").GetFloat("_Night"));
                Profile.TryGetSettings(out ColorGrading grading);
                Assert.Equal((-10f, 4f), (grading.saturation.value, grading.temperature.value));
                Profile.TryGetSettings(out RampFog fog);
                Assert.Equal((0.06f, 0.42f, 0.9f), (fog.fogZero.value, fog.fogOne.value, fog.fogIntensity.value));

                // The moon mark switches to the night values: sun 0.55, sky _Night 1, and the
                // river's red channel expected as the product 0.45 × 0.13, about 0.0585.
                TheGame.Valley("moon");
                Assert.Equal(0.55f, Sun.intensity, 3);
                Assert.Equal(1f, Material("matValley_sky_storm").GetFloat("_Night"));
                Assert.Equal(0.45f * 0.13f, Material("matValley_river").GetColor("_Color").r, 3);
                Profile.TryGetSettings(out grading);
                Assert.Equal((-25f, -10f), (grading.saturation.value, grading.temperature.value));
            }
            finally { TheGame.Run("run_end"); }
        }

        /// <summary>
        /// The tests edit this file by replacing whole "key = value" lines of text. If a default no
        /// longer matches, the file stays unchanged and the assertion after fv_look fails.
        /// </summary>
        static string Cfg => TheGame.ConfigFile("com.Quanenia.FinalValley.cfg");
        /// <summary>
        /// The valley's own light, found by child name under Root; the first test also asserts that
        /// it is RenderSettings.sun.
        /// </summary>
        static Light Sun => Root.transform.Find("Sun").GetComponent<Light>();
        /// <summary>
        /// A separate root object that carries stage behaviours such as the hour check, the Ripples
        /// holder and the koi Ways.
        /// </summary>
        static Transform Stage => SceneManager.GetActiveScene().GetRootGameObjects().First(g => g.name == "FinalValleyStage").transform;
        // The plug-in's own (internal) component of that type on the object.
        static MonoBehaviour Own(GameObject go, string type) => go.GetComponents<MonoBehaviour>().FirstOrDefault(c => c && c.GetType().Name == type);

        [Fact]
        public void FvNightSwitchesTheHourAndTheHourCheckPutsTheSealsBackForThirtySeconds()
        {
            try
            {
                TheGame.Valley("sun");
                // Printed captures what is written while the action runs. The 0.6 s wait lets the
                // hour check see the forced night and put the day back, so both messages land in
                // one capture and the sun ends at the day value.
                string printed = TheGame.Printed(() => { TheGame.Run("fv_night on"); TheGame.Wait(0.6f); });
                Assert.Contains("the valley by night", printed);
                Assert.Contains("the valley's hour put right: by day", printed);
                Assert.Equal(1.15f, Sun.intensity, 3);
                // After more than 30 seconds the hour check has turned itself off. A plain
                // fv_night then toggles to night and stays there, so the sun reads 0.55 a second
                // later.
                TheGame.Wait(30.5f);
                Assert.False(Own(Stage.gameObject, "ValleyHourCheck").enabled);
                TheGame.Run("fv_night");
                TheGame.Wait(1f);
                Assert.Equal(0.55f, Sun.intensity, 3);
                // overcast 1 sets the sky's _Overcast to 1 and scales the night sun by 0.55 once
                // more: 0.55 × 0.55 = 0.3025.
                TheGame.Run("fv_night overcast 1");
                Assert.Equal((1f, 0.55f * 0.55f), (Material("matValley_sky_storm").GetFloat("_Overcast"), Sun.intensity));
                // off goes back to day and clears the overcast: _Overcast 0, sun 1.15.
                TheGame.Run("fv_night off");
                Assert.Equal((0f, 1.15f), (Material("matValley_sky_storm").GetFloat("_Overcast"), Sun.intensity));
            }
            finally { TheGame.Run("run_end"); }
            // This runs after finally has ended the run, so the command is checked outside the
            // valley.
            Assert.Contains("not in the Final Valley", TheGame.Run("fv_night on"));
        }

        [Fact]
        public void FvLookReadsTheSettingsAgain()
        {
            // Saved before any edit, so finally can write the original text back and re-apply it
            // with fv_look, leaving later tests on the defaults.
            string saved = File.ReadAllText(Cfg);
            try
            {
                TheGame.Valley("sun");
                // Three settings change at once: sun 2, and a haze whose end (100) is nearer than
                // its start (400).
                File.WriteAllText(Cfg, saved.Replace("Sun intensity = 1.15", "Sun intensity = 2").Replace("Haze start = 240", "Haze start = 400").Replace("Haze end = 1680", "Haze end = 100"));
                Assert.Contains("look applied: sun 2,", TheGame.Run("fv_look"));
                Assert.Equal(2f, Sun.intensity);
                Profile.TryGetSettings(out RampFog fog);
                // The haze ends no nearer than it starts.
                Assert.Equal(0.1f, fog.fogZero.value, 4);
                // In these cases each haze setting appears in the fog as the setting over 4000
                // (240 → 0.06, 1680 → 0.42, 400 → 0.1). The end of 100 is lifted to just past the
                // start: 0.1 + 0.001 = 0.101.
                Assert.Equal(0.101f, fog.fogOne.value, 4);
                // A haze of zero gives the stage's own fog back.
                File.WriteAllText(Cfg, saved.Replace("Distance haze = 1", "Distance haze = 0"));
                TheGame.Run("fv_look");
                // fog was fetched before this fv_look and is not fetched again. The zero intensity
                // and the 0 to 1 range are therefore read from the same settings object the
                // command updated.
                Assert.Equal((0f, 0f, 1f), (fog.fogIntensity.value, fog.fogZero.value, fog.fogOne.value));
            }
            finally
            {
                // Order matters here: the original text goes back first, fv_look applies it while
                // still in the valley, and only then does the run end.
                File.WriteAllText(Cfg, saved);
                TheGame.Run("fv_look");
                TheGame.Run("run_end");
            }
        }

        [Fact]
        public void FvMatFvGradeAndFvFogPrintOrSetWhatTheyName()
        {
            try
            {
                TheGame.Valley("sun");
                // Material names match on a part of the name and regardless of case: "GROUND"
                // reaches matValley_ground. The reply echoes the full name and the new value.
                Assert.Contains("matValley_ground _Detail = 0.3", TheGame.Run("fv_mat GROUND _Detail 0.3"));
                Assert.Equal(0.3f, Material("matValley_ground").GetFloat("_Detail"), 4);
                // Three numbers set a colour. With no fourth number the reply shows alpha 1, and
                // the count line reports how many materials were changed.
                string colour = TheGame.Run("fv_mat ground _Color 1 0 0");
                Assert.Contains("matValley_ground _Color = RGBA(1.000, 0.000, 0.000, 1.000)", colour);
                Assert.Contains("fv_mat: 1 materials", colour);
                // A property that none of the matched materials has is reported as 0 materials.
                // With no property given at all, the usage text is printed instead.
                Assert.Contains("fv_mat: 0 materials", TheGame.Run("fv_mat ground _Nothing"));
                Assert.Contains("fv_mat <material name part>", TheGame.Run("fv_mat ground"));

                Profile.TryGetSettings(out ColorGrading grading);
                Assert.Contains("tint 12", TheGame.Run("fv_grade tint 12"));
                Assert.Equal(12f, grading.tint.value);
                Assert.Contains("fv_grade: unknown bogus", TheGame.Run("fv_grade bogus 1"));
                TheGame.Run("fv_grade saturation 50");
                // The look puts its own saturation back on the stage's, and leaves the tint as set.
                TheGame.Run("fv_look");
                Assert.Equal((-10f, 12f), (grading.saturation.value, grading.tint.value));

                Profile.TryGetSettings(out RampFog fog);
                // Four numbers give the start colour with alpha 0.5. The Color is compared
                // exactly, so the values must come through unchanged.
                Assert.Contains("start (1 0 0 0.5)", TheGame.Run("fv_fog start 1 0 0 0.5"));
                Assert.Equal(new Color(1f, 0f, 0f, 0.5f), fog.fogColorStart.value);
                Assert.Contains("power 2", TheGame.Run("fv_fog power 2"));
                // Both fv_grade and fv_fog refuse an unknown setting and name it in the reply.
                Assert.Contains("fv_fog: unknown fog", TheGame.Run("fv_fog fog 1"));
            }
            finally { TheGame.Run("fv_look"); TheGame.Run("run_end"); }
        }

        [Fact]
        public void TheWaterIsHeardNearTheCameraUntilTheValleyIsLeft()
        {
            string saved = File.ReadAllText(Cfg);
            try
            {
                TheGame.Valley("sun");
                // Entering the valley loads the DLC4_Stages bank and posts one waterfall event and
                // two stream events, in the order asserted. The waterfall emitter is sounds[0].
                Assert.True(AkBankManager.IsLoaded("DLC4_Stages"));
                var sounds = AkSoundEngine.Current.Where(p => p.eventName.StartsWith("Play_DLC4_Stages")).ToArray();
                Assert.Equal(new[] { "Play_DLC4_Stages_WaterFall", "Play_DLC4_Stages_Stream", "Play_DLC4_Stages_Stream" }, sounds.Select(p => p.eventName));
                // Halfway (the default reach) between the camera and the nearest point of the waterfall's box.
                var ear = LocalUserManager.GetFirstLocalUser().cameraRigController.sceneCam.transform.position;
                // The nearest point of the waterfall's box: camera x clamped to -42..40, y clamped
                // to -122..18, z fixed at -200. A camera at (50, 0, 0) pins to (40, 0, -200), so
                // the halfway emitter stands at (45, 0, -100).
                var pinned = new Vector3(Mathf.Clamp(ear.x, -42f, 40f), Mathf.Clamp(ear.y, -122f, 18f), -200f);
                Assert.True(Vector3.Distance(Vector3.Lerp(ear, pinned, 0.5f), sounds[0].gameObject.transform.position) < 0.01f);
                // A reach past 1 puts the sound on the water itself.
                File.WriteAllText(Cfg, saved.Replace("Water sound distance = 0.5", "Water sound distance = 3"));
                // fv_look re-reads the edited config, and the emitter moves onto the pinned point
                // itself instead of further.
                TheGame.Run("fv_look");
                Assert.True(Vector3.Distance(pinned, sounds[0].gameObject.transform.position) < 0.01f);
                File.WriteAllText(Cfg, saved);
                // The record of posted events is cleared before run_end, so the Stop_ count that
                // follows counts only what leaving posts.
                AkSoundEngine.posted.Clear();
                TheGame.Run("run_end");
                // Leaving stops the three sounds on their emitters and unloads the bank.
                Assert.Equal(3, AkSoundEngine.posted.Count(e => e.StartsWith("Stop_DLC4_Stages")));
                Assert.False(AkBankManager.IsLoaded("DLC4_Stages"));
            }
            finally { File.WriteAllText(Cfg, saved); TheGame.Run("fv_look"); TheGame.Run("run_end"); }
        }

        /// <summary>
        /// Counts the ring objects under the stage's Ripples holder that lie within the given
        /// distance. Inactive children and objects not named Ripple… are left out.
        /// </summary>
        static int LiveRingsNear(Vector3 at, float within) =>
            Stage.Find("Ripples").Cast<Transform>().Count(r => r.gameObject.activeSelf && r.name.StartsWith("Ripple") && Vector3.Distance(r.position, at) < within);

        [Fact]
        public void ABodyWalkingOnTheWaterLeavesRipplesAndAHardLandingSplashes()
        {
            try
            {
                TheGame.Valley("sun");
                var body = TheGame.Player;
                // Standing still on the water at y -126 for two frames must leave no ring near the
                // body.
                body.transform.position = new Vector3(30f, -126f, -20f);
                TheGame.Frames(2);
                Assert.Equal(0, LiveRingsNear(body.transform.position, 4f));
                // Ten steps of 0.5 along x, one per frame, move the body 5 units. Rings near the
                // final position show that walking makes them.
                for (int i = 0; i < 10; i++) { body.transform.position += new Vector3(0.5f, 0f, 0f); TheGame.Frames(1); }
                Assert.True(LiveRingsNear(body.transform.position, 4f) > 0);

                // Falling fast onto fresh water: a splash and two rings.
                var motor = body.characterMotor;
                // The landing spot is at x -30, far from the walk at x 30..35, so rings from the
                // walk fall outside the 4-unit count.
                body.transform.position = new Vector3(-30f, -126f, -20f);
                // One airborne frame falling at 30 units, then one grounded frame at rest, makes
                // the hard landing. Exactly two rings must result, plus live particles in a
                // particle system under Ripples.
                motor.isGrounded = false;
                motor.velocity = new Vector3(0f, -30f, 0f);
                TheGame.Frames(1);
                motor.isGrounded = true;
                motor.velocity = Vector3.zero;
                TheGame.Frames(1);
                Assert.Equal(2, LiveRingsNear(body.transform.position, 4f));
                Assert.Contains(Stage.Find("Ripples").GetComponentsInChildren<ParticleSystem>(), p => p.particleCount > 0);
            }
            finally { TheGame.Run("run_end"); }
        }

        [Fact]
        public void KoiSwimTheirPondsLeapAlongTheirWaysAndTheMarksBreathe()
        {
            try
            {
                TheGame.Valley("sun");
                // The way named Route0Pillar, its Koi child and the way's position as the centre
                // are what the loop follows.
                var way = Stage.Find("Ways").Cast<Transform>().First(w => w.name == "Route0Pillar");
                var koi = way.Find("Koi");
                var middle = way.position;
                // The camera comes within the koi's reach.
                TheGame.Player.transform.position = middle + new Vector3(0f, 0f, -10f);
                float highest = float.MinValue;
                bool swam = false, ringed = false;
                // 60 × 12 = 720 frames. Over them the test records the koi's highest y, whether it
                // was ever 2 units (± 0.01) from the centre, and whether any ring showed within 1
                // unit of the centre.
                for (int i = 0; i < 60 * 12; i++)
                {
                    TheGame.Frames(1);
                    highest = Mathf.Max(highest, koi.position.y);
                    swam |= Mathf.Abs(Vector3.Distance(koi.position, middle) - 2f) < 0.01f;
                    ringed |= LiveRingsNear(middle, 1f) > 0;
                }
                Assert.True(swam);
                // A leap counts only if the koi rises more than 10 above the way's centre.
                Assert.True(highest > middle.y + 10f, "the koi never leapt");

                var mark = way.Find("Mark").GetComponent<MeshRenderer>();
                var block = new MaterialPropertyBlock();
                var fades = new List<float>();
                // Three samples of the mark's _Fade, read from its property block 0.4 s apart. All
                // must lie in 0.52..0.92, and not all may be equal, so the fade is shown to
                // change.
                for (int i = 0; i < 3; i++) { TheGame.Wait(0.4f); mark.GetPropertyBlock(block); fades.Add(block.GetFloat("_Fade")); }
                Assert.All(fades, f => Assert.InRange(f, 0.52f, 0.92f));
                Assert.True(fades.Distinct().Count() > 1);
                // The mark's ripples from its centre.
                Assert.True(ringed);
            }
            finally { TheGame.Run("run_end"); }
        }

        [Fact]
        public void AKoiSpotsRideIsEscortedByThreeKoiThatDiveWhenItEnds()
        {
            try
            {
                TheGame.Valley("sun");
                var body = TheGame.Player;
                // Among networked objects that carry a ValleyKoiSpot, the one nearest (0, -126,
                // 62) is taken, so the same spot is chosen on every run.
                var spot = UnityEngine.Object.FindObjectsOfType<NetworkIdentity>().Where(n => Own(n.gameObject, "ValleyKoiSpot")).OrderBy(s => Vector3.Distance(s.transform.position, new Vector3(0f, -126f, 62f))).First();
                body.transform.position = spot.transform.position;
                // The first interaction succeeds. Two frames later the body carries an escort, and
                // a KoiEscort holder has three EscortKoi children. A second interaction on the
                // spot is refused while the ride lasts.
                Assert.True(body.GetComponent<Interactor>().AttemptInteraction(spot.gameObject));
                TheGame.Frames(2);
                var escort = Own(body.gameObject, "ValleyKoiEscort");
                Assert.NotNull(escort);
                var holder = GameObject.Find("KoiEscort");
                Assert.Equal(3, holder.transform.Cast<Transform>().Count(t => t.name == "EscortKoi"));
                Assert.False(body.GetComponent<Interactor>().AttemptInteraction(spot.gameObject));
                // After 12 s the escort component and the holder are both destroyed. A destroyed
                // Unity object compares as false, which is what Assert.False checks.
                TheGame.Wait(12f);
                Assert.False(escort);
                Assert.False(holder);
            }
            finally { TheGame.Run("run_end"); }
        }

        [Fact]
        public void FvDumpWritesTheScenesObjectsThoseNamedOrOfAComponentOverTheLastReport()
        {
            try
            {
                TheGame.Valley("sun");
                // With no filter the dump opens with the scene line, lists objects with a leading
                // "+", and lists components in brackets by full type name.
                TheGame.Run("fv_dump");
                Assert.StartsWith("scene zfinalvalley", Dump);
                Assert.Contains("+ FinalValleyStage", Dump);
                Assert.Contains("[DravaRio.FinalValley.ValleyHourCheck]", Dump);
                // name: keeps only objects of that name, so the stage root drops out. type: lists
                // objects that carry a component of that short type name, headed by "==" and the
                // object's path. Each report replaces the last, so a filter that matches nothing
                // leaves the file empty.
                TheGame.Run("fv_dump name:Sun");
                Assert.StartsWith("+ Sun ", Dump);
                Assert.Contains("Light ", Dump);
                Assert.DoesNotContain("FinalValleyStage", Dump);
                TheGame.Run("fv_dump type:ValleyAmbience");
                Assert.StartsWith("== FinalValleyStage/Ambience ", Dump);
                TheGame.Run("fv_dump name:Nothing");
                Assert.Equal("", Dump);
            }
            finally { TheGame.Run("run_end"); }
        }

        [Fact]
        public void FvInfoFvMusicAndFvHeightsReportTheStage()
        {
            try
            {
                TheGame.Valley("sun");
                // fv_info writes to the same dump file: the ambient mode, the sun's name and
                // intensity, the camera, the scene info and the run's figures.
                TheGame.Run("fv_info");
                Assert.Contains("ambient Trilight", Dump);
                Assert.Contains("sun Sun 1.15", Dump);
                Assert.Contains("camera Main Camera", Dump);
                Assert.Contains("SceneInfo SceneInfo sceneDef zfinalvalley", Dump);
                Assert.Contains("run stage clears", Dump);

                // fv_music lists each song with its states and the stages that use it, and marks
                // zfinalvalley's boss track with "(boss)".
                TheGame.Run("fv_music");
                Assert.Contains("muSong13 | states", Dump);
                Assert.Matches(@"muSong16 \|.*stages: .*zfinalvalley \(boss\)", Dump);
                // Two song names set the main track and the boss track. They are written to the
                // config as "Music = …" and put on the scene def at once; finally sets them back
                // to muSong13 and muSong16.
                TheGame.Run("fv_music muSong16 muSong13");
                Assert.Contains("Music = muSong16", File.ReadAllText(Cfg));
                var def = SceneCatalog.GetSceneDefFromSceneName("zfinalvalley");
                Assert.Equal(("muSong16", "muSong13"), (def.mainTrack.cachedName, def.bossTrack.cachedName));

                // These arguments cover x from 20 to 30 and z from -10 upward in steps of 10. The
                // first row is the "z\x" header followed by the x values, and the next row starts
                // with its z value of -10.
                TheGame.Run("fv_heights 20 -10 30 0 10");
                var rows = Dump.Split('\n');
                Assert.Equal(new[] { "z\\x", "20", "30" }, rows[0].Split(' ', StringSplitOptions.RemoveEmptyEntries));
                Assert.Equal(new[] { "-10", "0/-126w", "0/-126w" }, rows[1].Split(' ', StringSplitOptions.RemoveEmptyEntries));
                // Nothing lies under a point at (1000, 1000), so that cell holds a single dot.
                TheGame.Run("fv_heights 1000 1000 1000 1000 1");
                Assert.Equal(".", Dump.Split('\n')[1].Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);
            }
            finally { TheGame.Run("fv_music muSong13 muSong16"); TheGame.Run("run_end"); }
        }

        [Fact]
        public void FvEconomyAndFvCensusPrintTheCardsTheValleysDirectorHas()
        {
            try
            {
                // Outside the valley, fv_economy prints nothing once its own echoed command line
                // is removed.
                Assert.Equal("", TheGame.Run("fv_economy").Replace("> fv_economy", "").Trim());
                TheGame.Valley("sun");
                // The valley's monster cards (its seal stage's), by name and cost.
                var deck = ClassicStageInfo.instance.monsterSelection;
                // The deck's cards in deck order, with the "csc" prefix removed. Both commands
                // must print them in that order: fv_economy puts a space between name and cost,
                // fv_census a colon.
                var cards = Enumerable.Range(0, deck.Count).Select(i => deck.GetChoice(i).value).Select(c => (name: c.GetSpawnCard().name.Replace("csc", ""), c.cost)).ToList();
                Assert.NotEmpty(cards);
                Assert.Contains("monster cards (credits): " + string.Join(" ", cards.Select(c => c.name + " " + c.cost)), TheGame.Run("fv_economy"));
                Assert.Contains("[census] deck: " + string.Join(" ", cards.Select(c => c.name + ":" + c.cost)), TheGame.Run("fv_census"));
            }
            finally { TheGame.Run("run_end"); }
        }

        [Fact]
        public void FvPhotoWritesThePngAtTheAskedSize()
        {
            try
            {
                TheGame.Valley("sun");
                string file = Path.Combine(TheGame.Root, "BepInEx", "lab", "fv_photo.png");
                // The last argument, 96, is the image size. The reply names the camera that took
                // the picture.
                Assert.Contains("fv_photo: Main Camera", TheGame.Run("fv_photo 0 -100 0 0 -126 50 96"));
                var png = File.ReadAllBytes(file);
                // The PNG header's width and height.
                Assert.Equal((96, 96), (png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19], png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]));
                // After the shot the scene camera's target texture is null again, so the camera is
                // left drawing to the screen.
                Assert.Null(LocalUserManager.GetFirstLocalUser().cameraRigController.sceneCam.targetTexture);
            }
            finally { TheGame.Run("run_end"); }
        }

        [Fact]
        public void FvShopPortalPutsTheGamesBluePortalAhead()
        {
            try
            {
                TheGame.Valley("sun");
                // The reply gives the placement (0, 0, 8), and a SceneExitController named
                // PortalShop… must stand exactly there.
                Assert.Contains("the blue portal at (0.00, 0.00, 8.00)", TheGame.Run("fv_shopportal"));
                Assert.Contains(UnityEngine.Object.FindObjectsOfType<SceneExitController>(), e => e.name.StartsWith("PortalShop") && e.transform.position == new Vector3(0f, 0f, 8f));
            }
            finally { TheGame.Run("run_end"); }
        }

        [Fact]
        public void FvLogPlacesTheHoursLogCardAndTakingItUnlocksTheEntry()
        {
            // Records the cachedName of each granted unlock. The handler is removed in finally, so
            // it does not outlive this test.
            var granted = new List<string>();
            Action<UnlockableDef, CharacterBody> grant = (def, body) => granted.Add(def.cachedName);
            UnlockPickup.onUnlockGranted += grant;
            try
            {
                TheGame.Valley("moon");
                // At night exactly one log pickup exists, for the night stage's entry, and fv_log
                // adds a second one.
                var card = UnityEngine.Object.FindObjectsOfType<UnlockPickup>().Single();
                Assert.Equal("Logs.Stages.zfinalvalleynight", card.unlockableDef.cachedName);
                TheGame.Run("fv_log");
                Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<UnlockPickup>().Length);
                // Granting the card fires the unlock for the night entry only, and the card is
                // destroyed within a frame.
                card.GrantPickup(TheGame.Player);
                TheGame.Frames(1);
                Assert.Equal(new[] { "Logs.Stages.zfinalvalleynight" }, granted);
                Assert.False(card);

                // By day the single pickup is the day stage's entry. Outside the valley, on
                // golemplains, fv_log places nothing.
                TheGame.Valley("sun");
                Assert.Equal("Logs.Stages.zfinalvalley", UnityEngine.Object.FindObjectsOfType<UnlockPickup>().Single().unlockableDef.cachedName);
                TheGame.Scene("golemplains");
                TheGame.Run("fv_log");
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<UnlockPickup>());
            }
            finally { UnlockPickup.onUnlockGranted -= grant; TheGame.Run("run_end"); }
        }
    }
}
