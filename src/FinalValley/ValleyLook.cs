/*
 * Reads the valley's look settings from a BepInEx config and pushes them onto the running stage.
 * Init binds every entry once. Haze takes the stage's post-processing profile, records its own
 * colour grading as a base, and sets the RampFog haze. Apply reloads the config and lights the
 * valley: the sun or moon, the trilight ambient and the grading, then each renderer's shared
 * materials, chosen by shader name or material name prefix. SetHour flips Night and runs Apply and
 * ApplyHaze again, and Overcast works on the sky material and light that the last Apply cached.
 * Init must run before Apply, StormLook or the look commands.
 */
using BepInEx.Configuration;
using RoR2;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;

namespace DravaRio.FinalValley
{
    /// <summary>The valley's light and look, from the config's [Look] and [Night] sections:
    /// the stage's sun or moon, the sky's ambient, the distance haze, the colour grading and the
    /// valley's own materials (Storm's, the ground, the river, the forest, the mist and the sky).</summary>
    internal static class ValleyLook
    {
        /// <summary>
        /// Kept so that Apply can reload the file and pick up edits made while the game runs.
        /// </summary>
        private static ConfigFile config;
        /// <summary>
        /// All of these entries are null until Init runs. AmbienceReach, ApplyGrading and ApplyHaze
        /// check for that, but Apply, StormLook and the commands that read them do not.
        /// </summary>
        private static ConfigEntry<float> sunIntensity, sunPitch, sunYaw, ambientIntensity;
        private static ConfigEntry<float> stormBrightness, groundBrightness, groundDetail, greenDesat, riverBrightness, riverFoam, riverCurrent, forestBrightness, grassBrightness, wind, mist, waterSound, haze, hazeStart, hazeEnd, hazeSky;
        private static ConfigEntry<float> gradeSaturation, gradeTemperature, gradeContrast;
        private static ConfigEntry<string> sunColour, ambientSky, ambientEquator, ambientGround, hazeColour, greenTint;
        /// <summary>
        /// When Night is true, these are read in place of their day counterparts. Contrast has no
        /// night entry, so both hours share it.
        /// </summary>
        private static ConfigEntry<float> moonIntensity, moonPitch, moonYaw, nightAmbient, nightSky, nightWater, nightMist, nightForest, nightSaturation, nightTemperature;
        private static ConfigEntry<string> moonColour, nightAmbientSky, nightAmbientEquator, nightAmbientGround, nightHaze;

        /// <summary>The camera's far distance the haze's metres are measured against.</summary>
        private const float CameraFar = 4000f;

        /// <summary>The valley is at night.</summary>
        internal static bool Night { get; set; }

        /// <summary>Where the water's sound sits, as a share of the real distance (0.05..1; 0.5
        /// before the config is read).</summary>
        internal static float AmbienceReach
        {
            // Clamped on every read. For example, 0.02 gives 0.05 and 3 gives 1.
            get { return waterSound == null ? 0.5f : Mathf.Clamp(waterSound.Value, 0.05f, 1f); }
        }

        /// <summary>
        /// ConfigFile.Bind returns the entry stored in the file when the key exists, and otherwise
        /// creates one with the default shown. Calling this more than once rebinds the same keys.
        /// </summary>
        internal static void Init(ConfigFile file)
        {
            config = file;
            sunIntensity = file.Bind("Look", "Sun intensity", 1.15f, "The sun's strength");
            sunColour = file.Bind("Look", "Sun colour", "FFF2DB", "The sun's colour (hex RRGGBB)");
            sunPitch = file.Bind("Look", "Sun height", 52f, "Degrees above the horizon");
            sunYaw = file.Bind("Look", "Sun direction", 205f, "Degrees around (0 = shining downstream, 180 = toward the statues)");
            ambientIntensity = file.Bind("Look", "Ambient intensity", 1.35f, "The sky's light on everything (RoR2's stages use ~1.5)");
            ambientSky = file.Bind("Look", "Ambient sky", "9AAED9", "Ambient from above (hex)");
            ambientEquator = file.Bind("Look", "Ambient horizon", "7F8A8F", "Ambient from the sides (hex)");
            ambientGround = file.Bind("Look", "Ambient ground", "4F5449", "Ambient from below (hex)");
            stormBrightness = file.Bind("Look", "Storm brightness", 0.8f, "Storm's rock, grass, statues and trees under the game's light (1 = as exported)");
            groundBrightness = file.Bind("Look", "Ground brightness", 0.62f, "The valley's own ground (grass, earth, the rock on its steep bits) under the game's light");
            groundDetail = file.Bind("Look", "Ground detail", 1f, "The grass, earth and rock detail up close on Storm's ground and statues (0 = Storm's flat textures)");
            greenDesat = file.Bind("Look", "Grass desaturation", 0.5f, "How much of the grass's saturation goes (Storm's green is close to neon; 0 = as Storm drew it), on the ground and on Storm's grass bands");
            greenTint = file.Bind("Look", "Grass tint", "F7F5CC", "The grass's tint (hex; warmer than white = less neon)");
            // This value is not applied as it stands: ApplyGrading adds it to the stage's own
            // saturation and clamps the sum to -100..100.
            gradeSaturation = file.Bind("Look", "Colour saturation", -10f, "The valley's colour grading: saturation (-100..100; the game's post-processing pushes greens and blues; 0 = no grading of ours)");
            gradeTemperature = file.Bind("Look", "Colour temperature", 4f, "The valley's colour grading: temperature (-100..100, + = warmer)");
            gradeContrast = file.Bind("Look", "Colour contrast", 0f, "Added to the stage's colour grading's contrast (-100..100)");
            riverBrightness = file.Bind("Look", "River brightness", 1f, "The river's and the stream's colour");
            riverFoam = file.Bind("Look", "River foam", 1f, "Foam by the shores and in the rough water");
            riverCurrent = file.Bind("Look", "River current", 1f, "How fast the water's surface flows (1 = the exported current)");
            forestBrightness = file.Bind("Look", "Forest brightness", 1f, "The trees' crowns, the canopy beyond and the trunks");
            grassBrightness = file.Bind("Look", "Grass brightness", 1f, "The grass tufts");
            wind = file.Bind("Look", "Wind", 1f, "How much the wind sways the trees and the grass (0 = still)");
            mist = file.Bind("Look", "Mist", 1f, "How thick the mist is: the waterfall's spray, where the river leaves the zone and where the stream comes out of the forest");
            waterSound = file.Bind("Look", "Water sound distance", 0.5f, "Where the waterfall's and the river's sound sits, as a share of the real distance (1 = at the water, lower = nearer and louder)");
            haze = file.Bind("Look", "Distance haze", 1f, "How much the far land fades into the haze (0 = Titanic Plains' own fog): far away the valley's edges aren't seen, the haze is");
            hazeStart = file.Bind("Look", "Haze start", 240f, "Metres from the camera where the haze begins");
            // ApplyHaze divides both haze distances by CameraFar (4000 m), so 1680 m becomes 0.42
            // of the camera's range.
            hazeEnd = file.Bind("Look", "Haze end", 1680f, "Metres from the camera where only the haze is seen");
            hazeColour = file.Bind("Look", "Haze colour", "B8CFDE", "The haze's colour (hex), the sky's at the horizon");
            // This becomes the fog's skyboxStrength as 1 minus the value, so 0.15 gives 0.85.
            hazeSky = file.Bind("Look", "Haze on the sky", 0.15f, "How much the haze covers the sky (0 = the sky as it is)");
            moonIntensity = file.Bind("Night", "Moon intensity", 0.55f, "The moonlight's strength (the valley by night: the Moon's seal)");
            moonColour = file.Bind("Night", "Moon colour", "AFC3FF", "The moonlight's colour (hex RRGGBB)");
            moonPitch = file.Bind("Night", "Moon height", 28f, "Degrees above the horizon: the moon in the sky and its light");
            moonYaw = file.Bind("Night", "Moon direction", 325f, "Degrees around, as the sun's (325 = over Madara's side of the waterfall, seen looking upstream)");
            nightAmbient = file.Bind("Night", "Ambient intensity", 1.2f, "The night sky's light on everything");
            nightAmbientSky = file.Bind("Night", "Ambient sky", "3A4A6E", "Ambient from above by night (hex)");
            nightAmbientEquator = file.Bind("Night", "Ambient horizon", "2A3346", "Ambient from the sides by night (hex)");
            nightAmbientGround = file.Bind("Night", "Ambient ground", "16191F", "Ambient from below by night (hex)");
            nightSky = file.Bind("Night", "Sky brightness", 1f, "Storm's night sky: its clouds, moon and stars");
            nightHaze = file.Bind("Night", "Haze colour", "1E2A3C", "The haze by night (hex), the night sky's at the horizon");
            nightWater = file.Bind("Night", "Water brightness", 0.45f, "The river, its foam and the waterfall by night (share of the day's)");
            nightMist = file.Bind("Night", "Mist brightness", 0.4f, "The mist and the spray by night (share of the day's)");
            nightForest = file.Bind("Night", "Forest brightness", 0.5f, "The trees, the canopy and the grass tufts by night (share of the day's: their own light doesn't follow the moon's)");
            nightSaturation = file.Bind("Night", "Colour saturation", -25f, "The valley's colour grading by night: saturation (-100..100)");
            nightTemperature = file.Bind("Night", "Colour temperature", -10f, "The valley's colour grading by night: temperature (-100..100, - = colder)");
        }

        /// <summary>Takes the stage's post-processing profile (the previous one is destroyed): its colour
        /// grading gets the valley's grading and its RampFog the valley's distance haze.</summary>
        internal static void Haze(PostProcessProfile profile)
        {
            // Unity's bool test on an Object is false for null or destroyed objects. A different
            // profile frees the old one along with the effect settings it lists. Passing the same
            // profile again keeps its settings.
            if (liveProfile && liveProfile != profile)
            {
                foreach (PostProcessEffectSettings settings in liveProfile.settings)
                {
                    if (settings) UnityEngine.Object.Destroy(settings);
                }
                UnityEngine.Object.Destroy(liveProfile);
            }
            liveProfile = profile;
            // Left null when the profile has no ColorGrading. ApplyGrading may then add one
            // through Grading.
            liveGrading = profile.TryGetSettings<ColorGrading>(out ColorGrading grading) ? grading : null;
            if (liveGrading)
            {
                // Records the stage's own values so that ApplyGrading adds the config onto them,
                // instead of onto whatever it wrote last time.
                baseSaturation = liveGrading.saturation.value;
                baseTemperature = liveGrading.temperature.value;
                baseContrast = liveGrading.contrast.value;
                Log.Info("the stage's colour grading as it came: " + Describe(liveGrading));
                ApplyGrading();
            }
            else
            {
                // With no stage grading, the base is zero, so any grading added later takes the
                // config values as they stand.
                baseContrast = baseTemperature = baseSaturation = 0f;
                ApplyGrading();
            }
            // Without a RampFog the method returns here. The grading above has still been applied.
            if (!profile.TryGetSettings(out RampFog fog))
            {
                Log.Warning("the stage's post-processing has no RampFog: no haze");
                return;
            }
            if (liveFog != fog)
            {
                // Records the stage's own fog so that a haze of zero can give it back.
                baseFogIntensity = fog.fogIntensity.value;
                baseFogPower = fog.fogPower.value;
                baseFogZero = fog.fogZero.value;
                baseFogOne = fog.fogOne.value;
                baseFogHeight = fog.fogHeightIntensity.value;
                baseFogSkybox = fog.skyboxStrength.value;
                baseFogStart = fog.fogColorStart.value;
                baseFogMid = fog.fogColorMid.value;
                baseFogEnd = fog.fogColorEnd.value;
            }
            liveFog = fog;
            Log.Info("the stage's fog as it came: " + Describe(fog));
            ApplyHaze();
        }

        /// <summary>The valley's own colour grading: the config's saturation and temperature (by day or
        /// by night) and contrast are added to the stage's own values; where the stage has no grading,
        /// one is added only if any of them is set.</summary>
        private static void ApplyGrading()
        {
            // Before Init the entries are null, and nothing is done.
            if (gradeSaturation == null) return;
            float saturation = Night ? nightSaturation.Value : gradeSaturation.Value;
            float temperature = Night ? nightTemperature.Value : gradeTemperature.Value;
            // For example, by day with saturation -10, temperature 4 and contrast 0, wanted is
            // true. It is false only when all three are zero.
            bool wanted = saturation != 0f || temperature != 0f || gradeContrast.Value != 0f;
            // With no stage grading, the method returns when nothing is wanted or when Grading
            // finds no profile. Otherwise Grading has just created liveGrading, and the lines
            // below fill it.
            if (!liveGrading && (!wanted || !Grading())) return;
            // For example, a stage saturation of -5 plus the config's -10 gives -15. A stage value
            // of 95 plus 10 is clamped to 100.
            liveGrading.saturation.Override(Mathf.Clamp(baseSaturation + saturation, -100f, 100f));
            liveGrading.temperature.Override(Mathf.Clamp(baseTemperature + temperature, -100f, 100f));
            liveGrading.contrast.Override(Mathf.Clamp(baseContrast + gradeContrast.Value, -100f, 100f));
        }

        /// <summary>
        /// Returns true whenever a grading exists, adding one to the live profile if needed. It
        /// returns false only when there is no live profile. The added effect is switched on so
        /// that it renders.
        /// </summary>
        private static bool Grading()
        {
            if (liveGrading) return true;
            if (!liveProfile) return false;
            liveGrading = liveProfile.AddSettings<ColorGrading>();
            liveGrading.enabled.Override(true);
            Log.Info("the valley's own colour grading added: " + Describe(liveGrading));
            return true;
        }

        /// <summary>
        /// Builds a one-line dump for the log. InvariantCulture keeps the decimal point a dot in
        /// any locale, and "0.###" turns 1.23456 into "1.235".
        /// </summary>
        private static string Describe(ColorGrading g)
        {
            System.Func<float, string> g1 = v => v.ToString("0.###", CultureInfo.InvariantCulture);
            System.Func<Vector4, string> v4 = v => "(" + g1(v.x) + " " + g1(v.y) + " " + g1(v.z) + " " + g1(v.w) + ")";
            return "mode " + g.gradingMode.value + " (" + (g.gradingMode.overrideState ? "set" : "default") + ") tonemapper " + g.tonemapper.value
                + " lut " + (g.externalLut.value ? g.externalLut.value.name : "-")
                + " ldrLut " + (g.ldrLut.value ? g.ldrLut.value.name + " x" + g1(g.ldrLutContribution.value) : "-")
                + " temperature " + g1(g.temperature.value) + " tint " + g1(g.tint.value) + " hue " + g1(g.hueShift.value)
                + " saturation " + g1(g.saturation.value) + " brightness " + g1(g.brightness.value) + " exposure " + g1(g.postExposure.value)
                + " contrast " + g1(g.contrast.value) + " filter " + g.colorFilter.value
                + " lift " + v4(g.lift.value) + " gamma " + v4(g.gamma.value) + " gain " + v4(g.gain.value)
                + " mixer R(" + g1(g.mixerRedOutRedIn.value) + " " + g1(g.mixerRedOutGreenIn.value) + " " + g1(g.mixerRedOutBlueIn.value)
                + ") G(" + g1(g.mixerGreenOutRedIn.value) + " " + g1(g.mixerGreenOutGreenIn.value) + " " + g1(g.mixerGreenOutBlueIn.value)
                + ") B(" + g1(g.mixerBlueOutRedIn.value) + " " + g1(g.mixerBlueOutGreenIn.value) + " " + g1(g.mixerBlueOutBlueIn.value) + ")";
        }

        /// <summary>
        /// First makes sure a grading exists, and may create one. A set value is written raw,
        /// without the base or clamping. The next ApplyGrading overwrites saturation, temperature
        /// and contrast, but leaves tint, hue, exposure and brightness as this command set them.
        /// </summary>
        [ConCommand(commandName = "fv_grade", flags = ConVarFlags.None, helpText = "Final Valley dev: fv_grade = the valley's colour grading now; fv_grade <saturation|temperature|tint|hue|contrast|exposure|brightness> <value> = set it (until the next load or fv_look)")]
        private static void CCGrade(ConCommandArgs args)
        {
            if (!Grading())
            {
                UnityEngine.Debug.Log("[FinalValley] no valley colour grading (not in the Final Valley)");
                return;
            }
            if (args.Count >= 2)
            {
                float value = args.GetArgFloat(1);
                // The effect name is matched case-insensitively. An unknown name is logged, and
                // the grading is printed either way.
                switch (args[0].ToLowerInvariant())
                {
                    case "saturation": liveGrading.saturation.Override(value); break;
                    case "temperature": liveGrading.temperature.Override(value); break;
                    case "tint": liveGrading.tint.Override(value); break;
                    case "hue": liveGrading.hueShift.Override(value); break;
                    case "contrast": liveGrading.contrast.Override(value); break;
                    case "exposure": liveGrading.postExposure.Override(value); break;
                    case "brightness": liveGrading.brightness.Override(value); break;
                    default: UnityEngine.Debug.Log("[FinalValley] fv_grade: unknown " + args[0]); break;
                }
            }
            UnityEngine.Debug.Log("[FinalValley] grading: " + Describe(liveGrading));
        }

        /// <summary>
        /// Does nothing before Init or without a stage RampFog.
        /// </summary>
        private static void ApplyHaze()
        {
            if (!liveFog || haze == null) return;
            float amount = Mathf.Clamp01(haze.Value);
            // At an amount of zero or less, the stage's own fog values are put back.
            if (amount <= 0f)
            {
                liveFog.fogIntensity.Override(baseFogIntensity);
                liveFog.fogPower.Override(baseFogPower);
                liveFog.fogZero.Override(baseFogZero);
                liveFog.fogOne.Override(baseFogOne);
                liveFog.fogHeightIntensity.Override(baseFogHeight);
                liveFog.skyboxStrength.Override(baseFogSkybox);
                liveFog.fogColorStart.Override(baseFogStart);
                liveFog.fogColorMid.Override(baseFogMid);
                liveFog.fogColorEnd.Override(baseFogEnd);
                return;
            }
            Color colour = HazeColour;
            // With the defaults, 240 / 4000 gives a fogZero of 0.06.
            liveFog.fogZero.Override(Mathf.Clamp01(hazeStart.Value / CameraFar));
            // The lower bound keeps fogOne above fogZero. With the defaults it is 1680 / 4000 =
            // 0.42. An end of 100 m against a start of 240 m is raised to 0.061.
            liveFog.fogOne.Override(Mathf.Clamp(hazeEnd.Value / CameraFar, hazeStart.Value / CameraFar + 0.001f, 1f));
            // A full haze setting of 1 gives an intensity of 0.9. Half gives 0.45.
            liveFog.fogIntensity.Override(0.9f * amount);
            liveFog.fogPower.Override(1f);
            // Only the alpha ramps, from 0 through 0.55 to 1, so the colour stays the same and the
            // haze thickens with distance.
            liveFog.fogColorStart.Override(new Color(colour.r, colour.g, colour.b, 0f));
            liveFog.fogColorMid.Override(new Color(colour.r, colour.g, colour.b, 0.55f));
            liveFog.fogColorEnd.Override(new Color(colour.r, colour.g, colour.b, 1f));
            liveFog.skyboxStrength.Override(1f - Mathf.Clamp01(hazeSky.Value));
            // Height fog is switched off, so the haze depends only on distance.
            liveFog.fogHeightIntensity.Override(0f);
        }

        /// <summary>
        /// Same log dump as the grading one, with four decimals for the fog's distances.
        /// </summary>
        private static string Describe(RampFog fog)
        {
            System.Func<Color, string> g4 = v => "(" + v.r.ToString("0.###", CultureInfo.InvariantCulture) + " " + v.g.ToString("0.###", CultureInfo.InvariantCulture) + " " + v.b.ToString("0.###", CultureInfo.InvariantCulture) + " " + v.a.ToString("0.###", CultureInfo.InvariantCulture) + ")";
            System.Func<float, string> g1 = v => v.ToString("0.####", CultureInfo.InvariantCulture);
            return "intensity " + g1(fog.fogIntensity.value) + " power " + g1(fog.fogPower.value) + " zero " + g1(fog.fogZero.value) + " one " + g1(fog.fogOne.value) + " height " + g1(fog.fogHeightStart.value) + ".." + g1(fog.fogHeightEnd.value) + " x" + g1(fog.fogHeightIntensity.value) + " start " + g4(fog.fogColorStart.value) + " mid " + g4(fog.fogColorMid.value) + " end " + g4(fog.fogColorEnd.value) + " skybox " + g1(fog.skyboxStrength.value);
        }

        /// <summary>
        /// Values are written raw and unclamped, and they last until the next ApplyHaze. The start,
        /// mid and end colours read four numbers, from the second to the fifth argument.
        /// </summary>
        [ConCommand(commandName = "fv_fog", flags = ConVarFlags.None, helpText = "Final Valley dev: fv_fog = the valley's distance fog now; fv_fog <intensity|power|zero|one|hstart|hend|hintensity|skybox> <value> or <start|mid|end> <r g b a> = change it (until the next load or fv_look)")]
        private static void CCFog(ConCommandArgs args)
        {
            if (!liveFog)
            {
                UnityEngine.Debug.Log("[FinalValley] no valley fog (not in the Final Valley)");
                return;
            }
            if (args.Count >= 2)
            {
                // The parameter name is matched case-insensitively. Anything unknown is logged,
                // and the fog is printed either way.
                string name = args[0].ToLowerInvariant();
                System.Func<int, float> number = k => args.GetArgFloat(k);
                switch (name)
                {
                    case "intensity": liveFog.fogIntensity.Override(number(1)); break;
                    case "power": liveFog.fogPower.Override(number(1)); break;
                    case "zero": liveFog.fogZero.Override(number(1)); break;
                    case "one": liveFog.fogOne.Override(number(1)); break;
                    case "hstart": liveFog.fogHeightStart.Override(number(1)); break;
                    case "hend": liveFog.fogHeightEnd.Override(number(1)); break;
                    case "hintensity": liveFog.fogHeightIntensity.Override(number(1)); break;
                    case "skybox": liveFog.skyboxStrength.Override(number(1)); break;
                    case "start": liveFog.fogColorStart.Override(new Color(number(1), number(2), number(3), number(4))); break;
                    case "mid": liveFog.fogColorMid.Override(new Color(number(1), number(2), number(3), number(4))); break;
                    case "end": liveFog.fogColorEnd.Override(new Color(number(1), number(2), number(3), number(4))); break;
                    default: UnityEngine.Debug.Log("[FinalValley] fv_fog: unknown " + name); break;
                }
            }
            UnityEngine.Debug.Log("[FinalValley] fog: " + Describe(liveFog));
        }

        /// <summary>The stage's post-processing profile in use.</summary>
        private static PostProcessProfile liveProfile;

        /// <summary>The stage's own fog (so a Look re-applies on it rather than a fresh copy).</summary>
        private static RampFog liveFog;
        /// <summary>The fog's own values as the stage has them.</summary>
        private static float baseFogIntensity, baseFogPower, baseFogZero, baseFogOne, baseFogHeight, baseFogSkybox;
        private static Color baseFogStart, baseFogMid, baseFogEnd;

        /// <summary>The stage's own colour grading, on its own profile (so a Look re-applies on it, and
        /// the grading is the valley's even where the stage has none).</summary>
        private static ColorGrading liveGrading;
        /// <summary>The grading's own values as the stage has them (the valley's own are added to
        /// these).</summary>
        private static float baseSaturation, baseTemperature, baseContrast;

        /// <summary>The haze's colour for the hour, by day or by night.</summary>
        private static Color HazeColour => Night
            ? Hex(nightHaze.Value, new Color(0.12f, 0.16f, 0.24f))
            : Hex(hazeColour.Value, new Color(0.72f, 0.81f, 0.87f));
        /// <summary>The sky's material and the stage's sun as the last Look set them - kept
        /// for the overcast dimming.</summary>
        private static Material skyMaterial;
        /// <summary>
        /// The light the last Apply lit, so that Overcast can dim it without a scene search.
        /// </summary>
        private static Light sunLight;
        /// <summary>
        /// The intensity the last Apply gave the light. Overcast scales from this, so repeated
        /// calls do not compound.
        /// </summary>
        private static float sunBase;

        /// <summary>The sky's clouds take over and, by night, the moon's light dims
        /// (0 = as the hour has it).</summary>
        internal static void Overcast(float amount)
        {
            // For example, with a moon intensity of 0.55 at night, an amount of 1 gives 0.55 ×
            // 0.55 = 0.3025, and 0.5 gives about 0.43.
            amount = Mathf.Clamp01(amount);
            // The sky's clouds follow the amount by day and by night alike.
            if (skyMaterial) skyMaterial.SetFloat("_Overcast", amount);
            // The light dims only at night. By day its intensity is left as Apply set it.
            if (sunLight && Night) sunLight.intensity = sunBase * (1f - 0.45f * amount);
        }

        /// <summary>
        /// Takes RRGGBB hex digits, with surrounding whitespace and any leading '#' removed. A null
        /// string or text that does not parse gives the fallback. The result's alpha is always 1.
        /// </summary>
        private static Color Hex(string text, Color fallback)
        {
            int value;
            if (text == null || !int.TryParse(text.Trim().TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                return fallback;
            // Each byte is scaled to 0..1. For example, "FFF2DB" gives 255, 242 and 219, which is
            // (1, 0.949, 0.859).
            return new Color(((value >> 16) & 255) / 255f, ((value >> 8) & 255) / 255f, (value & 255) / 255f);
        }

        /// <summary>Storm's own material: the Look's brightness, ground detail, grass desaturation and
        /// tint.</summary>
        internal static void StormLook(Material material)
        {
            material.SetColor("_Color", Grey(stormBrightness.Value));
            // Materials whose names start with matValley_far keep their own _Detail.
            if (!material.name.StartsWith("matValley_far")) material.SetFloat("_Detail", Mathf.Clamp01(groundDetail.Value));
            material.SetFloat("_GreenDesat", Mathf.Clamp01(greenDesat.Value));
            material.SetColor("_GreenTint", Hex(greenTint.Value, new Color(0.97f, 0.96f, 0.8f)));
            // Storm's grass bands take the ground's brightness, so they match the valley's own
            // ground.
            material.SetColor("_GrassColor", Grey(groundBrightness.Value));
        }

        /// <summary>Reads the config again and lights the valley with it: the sun or moon, the ambient,
        /// the colour grading and the valley's materials.</summary>
        internal static void Apply(GameObject root)
        {
            // Throws before Init, because config is still null then. Reloading updates the bound
            // entries' values in place.
            config.Reload();
            // Read once, so the whole pass (light, ambient, grading and materials) uses the same
            // hour.
            bool night = Night;
            // Only a direct child named "Sun" is found. Without it, the light steps are skipped,
            // and so is the sky's _MoonDir.
            Transform sunTransform = root.transform.Find("Sun");
            Light sun = sunTransform ? sunTransform.GetComponent<Light>() : null;
            if (sun)
            {
                sun.intensity = night ? moonIntensity.Value : sunIntensity.Value;
                // By day, an unparsable colour keeps the light's current colour. By night it falls
                // back to a fixed pale blue.
                sun.color = night ? Hex(moonColour.Value, new Color(0.69f, 0.76f, 1f)) : Hex(sunColour.Value, sun.color);
                // Pitch turns about the X axis and yaw about Y. For example, (52, 205) points the
                // light 52 degrees downward.
                sun.transform.rotation = night ? Quaternion.Euler(moonPitch.Value, moonYaw.Value, 0f) : Quaternion.Euler(sunPitch.Value, sunYaw.Value, 0f);
                RenderSettings.sun = sun;
                sunLight = sun;
                // Taken after the intensity is set, which also undoes any earlier overcast
                // dimming.
                sunBase = sun.intensity;
            }
            float ambient = night ? nightAmbient.Value : ambientIntensity.Value;
            RenderSettings.ambientMode = AmbientMode.Trilight;
            // Each colour is scaled by the intensity. For example, 9AAED9 × 1.35 gives about
            // (0.82, 0.92, 1.15), so the values can go above 1.
            RenderSettings.ambientSkyColor = Hex(night ? nightAmbientSky.Value : ambientSky.Value, Color.gray) * ambient;
            RenderSettings.ambientEquatorColor = Hex(night ? nightAmbientEquator.Value : ambientEquator.Value, Color.gray) * ambient;
            RenderSettings.ambientGroundColor = Hex(night ? nightAmbientGround.Value : ambientGround.Value, Color.gray) * ambient;
            // Lets the changed ambient reach the environment lighting.
            DynamicGI.UpdateEnvironment();

            // The night share multiplies the day's value. Max keeps a negative setting at zero.
            float forestLight = night ? Mathf.Max(0f, nightForest.Value) : 1f;
            Color storm = Grey(stormBrightness.Value);
            Color trees = Grey(forestBrightness.Value * forestLight);
            Color grass = Grey(grassBrightness.Value * forestLight);
            float desat = Mathf.Clamp01(greenDesat.Value);
            Color grassTint = Hex(greenTint.Value, new Color(0.97f, 0.96f, 0.8f));
            float waterLight = night ? Mathf.Max(0f, nightWater.Value) : 1f;
            float mistLight = night ? Mathf.Max(0f, nightMist.Value) : 1f;
            ApplyGrading();

            // A material shared by several renderers is set only once.
            HashSet<Material> done = new HashSet<Material>();
            // The true argument includes inactive children, so hidden parts are lit as well.
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    if (!material || !done.Add(material)) continue;
                    string materialName = material.name;
                    string shader = material.shader.name;
                    // The shader name is tried first, then the material name prefixes. The first
                    // match wins, and unmatched materials are left alone.
                    if (shader == "Quanenia/ValleyStorm")
                    {
                        StormLook(material);
                    }
                    else if (shader == "Quanenia/ValleyGround")
                    {
                        material.SetColor("_Color", Grey(groundBrightness.Value));
                        material.SetFloat("_Detail", Mathf.Clamp01(groundDetail.Value));
                        material.SetFloat("_GrassDesat", desat);
                        material.SetColor("_GrassTint", grassTint);
                    }
                    else if (shader == "Quanenia/ValleyBlend")
                    {
                        material.SetColor("_Color", storm);
                    }
                    else if (shader == "Quanenia/ValleyWater")
                    {
                        float wl = riverBrightness.Value * waterLight;
                        // For example, a river brightness of 1 at night with a water share of 0.45
                        // gives a deep colour of (0.0585, 0.144, 0.117).
                        material.SetColor("_Color", new Color(0.13f * wl, 0.32f * wl, 0.26f * wl, 1f));
                        material.SetColor("_ShallowColor", new Color(0.26f * wl, 0.47f * wl, 0.36f * wl, 1f));
                        // At night the water reflects the night haze brightened by 1.4. By day it
                        // reflects a fixed sky blue.
                        material.SetColor("_SkyColor", night ? HazeColour * 1.4f : new Color(0.62f, 0.78f, 0.92f, 1f));
                        material.SetColor("_FoamColor", new Color(0.93f * waterLight, 0.97f * waterLight, waterLight, 1f));
                        material.SetFloat("_Specular", 0.04f);
                        material.SetFloat("_Smoothness", 0.78f);
                        material.SetFloat("_Bump", 0.6f);
                        // With the default foam setting of 1, shore foam is 0.3 and streaks are 1.
                        material.SetFloat("_Foam", 0.3f * riverFoam.Value);
                        material.SetFloat("_FoamScale", 20f);
                        material.SetFloat("_Streaks", riverFoam.Value);
                        material.SetFloat("_FlowScale", 1.2f * riverCurrent.Value);
                    }
                    else if (shader == "Quanenia/ValleyFoliage")
                    {
                        // Grass tufts and trunks get fixed tints scaled by their brightness. Every
                        // other foliage material takes the tree grey as it is.
                        bool grassTuft = materialName.StartsWith("matValley_grass");
                        if (grassTuft) material.SetColor("_Color", new Color(0.38f * grass.r, 0.52f * grass.g, 0.26f * grass.b, 1f));
                        else if (materialName.StartsWith("matValley_trunk")) material.SetColor("_Color", new Color(0.7f * trees.r, 0.62f * trees.g, 0.56f * trees.b, 1f));
                        else material.SetColor("_Color", trees);
                        // Carpet materials get no wind. Tufts sway at 0.22 and the rest at 0.35,
                        // both times the wind setting.
                        if (!materialName.StartsWith("matValley_carpet")) material.SetFloat("_Wind", (grassTuft ? 0.22f : 0.35f) * Mathf.Max(0f, wind.Value));
                    }
                    else if (shader == "Quanenia/ValleyFog")
                    {
                        // Derived from _BaseDensity, so repeated Applies do not compound. For
                        // example, a base of 0.8 with mist 1.5 always gives 1.2.
                        material.SetFloat("_Density", material.GetFloat("_BaseDensity") * Mathf.Max(0f, mist.Value));
                        material.SetColor("_Color", new Color(0.88f * mistLight, 0.92f * mistLight, 0.95f * mistLight, 1f));
                        material.SetFloat("_Glow", night ? 0.15f : 0.4f);
                    }
                    else if (shader == "Quanenia/ValleyFall")
                    {
                        // Mist materials get 1.1 × mistLight, which is 0.44 at night with the
                        // default 0.4. Other falls get 1.1 × 0.45 × 0.75 ≈ 0.37 at night, and 1.1
                        // by day.
                        material.SetFloat("_Brightness", 1.1f * (materialName.StartsWith("matValley_mist") ? mistLight : night ? waterLight * 0.75f : 1f));
                    }
                    else if (shader == "Quanenia/ValleyRipple")
                    {
                        // The alpha is 0.85 for drop materials and 0.7 for other ripples, by day
                        // and by night.
                        float alpha = materialName.StartsWith("matValley_drop") ? 0.85f : 0.7f;
                        material.SetColor("_Color", night ? new Color(0.45f, 0.5f, 0.6f, alpha) : new Color(0.95f, 0.98f, 1f, alpha));
                    }
                    else if (materialName.StartsWith("matValley_skybelow")) material.SetColor("_Color", HazeColour);
                    else if (materialName.StartsWith("matValley_sky_"))
                    {
                        // If several sky materials match, the last one seen is the one Overcast
                        // drives.
                        skyMaterial = material;
                        material.SetFloat("_Night", night ? 1f : 0f);
                        material.SetColor("_NightTint", Grey(nightSky.Value));
                        // The negated forward vector points back toward the light, which is where
                        // the sky draws the moon.
                        if (sun) material.SetVector("_MoonDir", (Vector4)(-sun.transform.forward));
                        // Each Apply clears the clouds, as it also resets the light's intensity.
                        material.SetFloat("_Overcast", 0f);
                    }
                    else if (materialName.StartsWith("matValley_ring")) material.SetColor("_Color", night ? new Color(0.16f, 0.2f, 0.28f, 1f) : Color.white);
                }
            }
        }

        /// <summary>
        /// Opaque grey with all three channels set to the value. Values above 1 brighten.
        /// </summary>
        private static Color Grey(float value)
        {
            return new Color(value, value, value, 1f);
        }

        /// <summary>
        /// Only the active scene's root named FinalValley is searched. The name part is matched
        /// case-insensitively, and the property name is matched exactly.
        /// </summary>
        [ConCommand(commandName = "fv_mat", flags = ConVarFlags.None, helpText = "Final Valley dev: fv_mat <material name part> <property> [value | r g b a] = read or set a float or a colour on the valley's materials (until the next load or fv_look)")]
        private static void CCMaterial(ConCommandArgs args)
        {
            Scene scene = SceneManager.GetActiveScene();
            GameObject root = scene.GetRootGameObjects().FirstOrDefault(g => g.name == "FinalValley");
            if (!root || args.Count < 2)
            {
                UnityEngine.Debug.Log("[FinalValley] fv_mat <material name part> <property> [value | r g b a] (in the Final Valley)");
                return;
            }
            string part = args[0].ToLowerInvariant();
            string property = args[1];
            HashSet<Material> done = new HashSet<Material>();
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
                foreach (Material material in renderer.sharedMaterials)
                    if (material && material.name.ToLowerInvariant().Contains(part) && material.HasProperty(property) && done.Add(material))
                    {
                        // Used only to choose how the value is printed.
                        bool colour = material.shader.GetPropertyType(material.shader.FindPropertyIndex(property)) == ShaderPropertyType.Color;
                        // Three arguments set a float, five or six set a colour (alpha defaults to
                        // 1), and two or four only read the value.
                        if (args.Count == 3) material.SetFloat(property, args.GetArgFloat(2));
                        else if (args.Count >= 5) material.SetColor(property, new Color(args.GetArgFloat(2), args.GetArgFloat(3), args.GetArgFloat(4), args.Count > 5 ? args.GetArgFloat(5) : 1f));
                        UnityEngine.Debug.Log("[FinalValley] " + material.name + " " + property + " = " + (colour ? material.GetColor(property).ToString() : material.GetFloat(property).ToString(CultureInfo.InvariantCulture)));
                    }
            // Counts each matching material that has the property, whether it was read or set.
            UnityEngine.Debug.Log("[FinalValley] fv_mat: " + done.Count + " materials");
        }

        [ConCommand(commandName = "fv_night", flags = ConVarFlags.None, helpText = "Final Valley dev: fv_night [on|off] = the valley by night or by day now (until the next load); fv_night overcast <0-1> = the duel's clouds")]
        private static void CCNight(ConCommandArgs args)
        {
            Scene scene = SceneManager.GetActiveScene();
            if (scene.name != "zfinalvalley")
            {
                UnityEngine.Debug.Log("[FinalValley] not in the Final Valley");
                return;
            }
            // "overcast" with a value dims and leaves the hour as it is.
            if (args.Count > 1 && args[0] == "overcast")
            {
                Overcast(args.GetArgFloat(1));
                return;
            }
            // "off" gives day, and any other first word gives night. With no word, the hour
            // toggles.
            SetHour(args.Count > 0 ? args[0] != "off" : !Night);
            UnityEngine.Debug.Log("[FinalValley] the valley by " + (Night ? "night" : "day"));
        }

        /// <summary>
        /// Switch the valley between day and night: the Look is applied again on the valley's roots
        /// with the hour's light, and the haze follows.
        /// </summary>
        internal static void SetHour(bool night)
        {
            // Set before Apply, which reads Night. ApplyHaze runs last so that the haze colour
            // matches the new hour. This method does not check the scene, so without a FinalValley
            // root only the haze changes.
            Night = night;
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
                if (root.name == "FinalValley") Apply(root);
            ApplyHaze();
        }

        [ConCommand(commandName = "fv_look", flags = ConVarFlags.None, helpText = "Final Valley: read the Look section of the config again and light the stage with it")]
        private static void CCLook(ConCommandArgs args)
        {
            Scene scene = SceneManager.GetActiveScene();
            if (scene.name != "zfinalvalley")
            {
                UnityEngine.Debug.Log("[FinalValley] not in the Final Valley");
                return;
            }
            // Keeps the current hour. Apply reloads the config, so both the Look and Night
            // sections are read again.
            foreach (GameObject root in scene.GetRootGameObjects())
                if (root.name == "FinalValley") Apply(root);
            ApplyHaze();
            // Only the day values are printed, even at night.
            UnityEngine.Debug.Log("[FinalValley] look applied: sun " + sunIntensity.Value + ", ambient " + ambientIntensity.Value + ", storm " + stormBrightness.Value + ", haze " + haze.Value + " (" + hazeStart.Value + ".." + hazeEnd.Value + " m)");
        }
    }
}
