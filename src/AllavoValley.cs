/*
 * Stages the title screen's valley. Init binds three settings, hooks scene changes so that
 * entering the scene named "title" opens AllavoValleyStage, and then starts AllavoValleyMenu. Pair
 * choice walks the fixed pairOrder ring and keeps only pairs whose two halves are both registered.
 * onStatues holds the current index and starts at -1, so the first OnStatues call resumes after
 * the pair saved in lastOpening and writes the new choice back. Lab reads chat verbs with
 * comma-separated numbers, updates static placement fields on AllavoValleyStage and places the
 * current stage again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using DravaRio;
using RoR2;
using RoR2.UI.MainMenu;
using UnityEngine;

namespace DravaRio
{
    /// <summary>The Final Valley carries the title screen: one pair stands on the statues and they clash now and then.</summary>
    public static class AllavoValley
    {
        /// <summary>
        /// These names are what lastOpening stores and what pairOrder is searched for; a saved
        /// value matching none of them gives IndexOf -1, and NextReady then starts from index 0.
        /// </summary>
        public const string Shippuden = "Shippuden";
        public const string Sage = "Sage";
        public const string SixPaths = "SixPaths";

        /// <summary>
        /// Marks in ascending order; burstAt and goneAt share 3.5, and all of them up to stopAt,
        /// meetAt and goneAt lie within duration 3.9, while firstWait and nextWait are set apart
        /// from it.
        /// </summary>
        public const float vanishAt = 0f;
        public const float enterAt = 0.3f;
        public const float reachAt = 1.45f;
        public const float stopAt = 1.9f;
        public const float meetAt = 1.95f;
        public const float burstAt = 3.5f;
        public const float goneAt = 3.5f;
        public const float duration = 3.9f;
        public const float firstWait = 10f;
        public const float nextWait = 40f;

        /// <summary>The setting for the pair on the statues clashing now and then (off: they just stand there).</summary>
        public static ConfigEntry<bool> clashOn;

        /// <summary>The display setting for the living pairs of the Final Valley's statues (off: neither shows).</summary>
        public static ConfigEntry<bool> shownOn;

        /// <summary>The pair that stood on the statues first last session.</summary>
        public static ConfigEntry<string> lastOpening;

        /// <summary>
        /// Walks pairOrder rather than the dictionary, so the list keeps ring order; a pair
        /// registered with only one half, or with a null half, is left out.
        /// </summary>
        internal static List<string> Ready()
        {
            var ready = new List<string>();
            foreach (var key in pairOrder)
                if (pairs.TryGetValue(key, out var halves) && halves[0] != null && halves[1] != null) ready.Add(key);
            return ready;
        }

        /// <summary>The pair on the statues: the first time, the one after the pair that opened last session;
        /// afterwards the current one, or the next ready one if it is no longer ready; null when none is ready.</summary>
        internal static string OnStatues(List<string> ready)
        {
            // With nothing ready, onStatues is left alone, so a session that has not chosen yet
            // still resumes from lastOpening later.
            if (ready.Count == 0) return null;

            // Example: saved "Sage" (index 1) with Shippuden and SixPaths ready gives NextReady(1)
            // = 2, so SixPaths opens and is saved.
            if (onStatues < 0)
            {
                onStatues = NextReady(Array.IndexOf(pairOrder, lastOpening.Value), ready);
                lastOpening.Value = pairOrder[onStatues];
                Log.Info("Valley: this session opens with " + pairOrder[onStatues]);
            }
            else if (!ready.Contains(pairOrder[onStatues])) onStatues = NextReady(onStatues, ready);

            return pairOrder[onStatues];
        }

        /// <summary>The ready pair after the current one; null with none.</summary>
        internal static string Next(List<string> ready)
        {
            if (ready.Count == 0) return null;

            // Unlike OnStatues this never touches lastOpening; with a single ready pair the walk
            // comes full circle and returns that same pair.
            onStatues = NextReady(onStatues, ready);
            return pairOrder[onStatues];
        }

        /// <summary>
        /// Index into pairOrder; -1 until the first OnStatues or Next call that has a ready pair.
        /// </summary>
        private static int onStatues = -1;
        internal static readonly string[] pairOrder = { Shippuden, Sage, SixPaths };

        /// <summary>
        /// Searches from the slot after from and wraps around, checking the from slot itself last.
        /// It returns 0 when no name in ready appears in pairOrder, even if ready is not empty.
        /// </summary>
        private static int NextReady(int from, List<string> ready)
        {
            for (int i = 1; i <= pairOrder.Length; i++)
            {
                // The second modulo keeps the index non-negative for a negative from; for example
                // from = 2 and i = 1 gives (3 % 3 + 3) % 3 = 0.
                int idx = (((from + i) % pairOrder.Length) + pairOrder.Length) % pairOrder.Length;
                if (ready.Contains(pairOrder[idx])) return idx;
            }
            return 0;
        }

        /// <summary>
        /// Each value must hold at least two entries, because Ready reads [0] and [1] directly.
        /// </summary>
        private static readonly Dictionary<string, Half[]> pairs = new Dictionary<string, Half[]>();

        /// <summary>
        /// Must run before OnStatues, which reads lastOpening.Value. Each call adds one more scene
        /// handler, so a second call would open the stage twice on every entry to the title scene.
        /// </summary>
        internal static void Init(ConfigFile config)
        {
            clashOn = config.Bind("Valley", "Final Valley clash", true, "On the title screen, the pair on the Final Valley's statues clashes now and then (off: they just stand there)");
            shownOn = config.Bind("Valley", "Final Valley shown", true, "On the title screen, the Final Valley's statues with Naruto and Sasuke on them (off: none of it shows)");
            lastOpening = config.Bind("Valley", "Last opening pair", "", "Kept by the mod: the pair that stood on the statues first last session (the next session opens with the one after it)");
            UnityEngine.SceneManagement.SceneManager.activeSceneChanged += (_, next) =>
            {
                // Exact, case-sensitive match on the scene name; every other scene is ignored.
                if (next.name == "title") AllavoValleyStage.Open();
            };
            AllavoValleyMenu.Init();
        }

        private class Half { public Func<AllavoValleyActor> make; }

        //a mod's half of a title-screen pair: the pair (pairOrder), its side (true: Naruto) and what makes its actor
        public static void Register(string pair, bool naruto, Func<AllavoValleyActor> make)
        {
            if (!pairs.TryGetValue(pair, out var halves)) pairs[pair] = halves = new Half[2];
            halves[naruto ? 0 : 1] = make == null ? null : new Half { make = make };
        }

        /// <summary>A new actor for that half of the pair; null when the half isn't registered.</summary>
        internal static AllavoValleyActor Make(string pair, bool naruto)
        {
            return pairs.TryGetValue(pair, out var halves) && halves[naruto ? 0 : 1] is Half half ? half.make() : null;
        }

        /// <summary>The title screen's lab verbs, from chat: clash (now), next (the next pair), probe,
        /// statues x,y,distance,tall,yaw,buried,apart (place the statues), perch scale,
        /// thrust side,state,seconds,holdAt[,growth,scale], reach ballReach,stopGap,
        /// fight x,y,distance,size (put the clashing pair in place); anything else reports the scene, menu, cameras and ready pairs.</summary>
        public static string Lab(string what)
        {
            var stage = AllavoValleyStage.current;
            // Space and colon both split, so "fight 0,5" and "fight:0,5" read alike; tokens past
            // the second are dropped, and a null command falls through to the report.
            var parts = (what ?? "").Split(new[] { ' ', ':' });
            var args = parts.Length > 1 ? parts[1].Split(',') : new string[0];
            switch (parts[0])
            {
                case "clash":
                    if (!stage) return "no stage";
                    stage.ClashNow();
                    return "clash";
                case "next":
                    if (!stage) return "no stage";
                    stage.NextPair();
                    return "pair " + stage.PairName;
                case "probe":
                    return AllavoValleyStage.Probe();
                case "statues":
                    if (!stage) return "no stage";
                    // A missing or unreadable number keeps the current value: "statues 3,,40" sets
                    // x to 3, keeps y and sets distance to 40.
                    AllavoValleyStage.statuesAt = new Vector2(Number(args, 0, AllavoValleyStage.statuesAt.x), Number(args, 1, AllavoValleyStage.statuesAt.y));
                    AllavoValleyStage.statuesDistance = Number(args, 2, AllavoValleyStage.statuesDistance);
                    AllavoValleyStage.statuesTall = Number(args, 3, AllavoValleyStage.statuesTall);
                    AllavoValleyStage.statuesYaw = Number(args, 4, AllavoValleyStage.statuesYaw);
                    AllavoValleyStage.statuesBuried = Number(args, 5, AllavoValleyStage.statuesBuried);
                    AllavoValleyStage.statuesApart = Number(args, 6, AllavoValleyStage.statuesApart);
                    // Places the stage again so the new values show at once, and returns the
                    // stage's dump.
                    stage.Place();
                    return stage.Dump();
                case "perch":
                    if (!stage) return "no stage";
                    AllavoValleyStage.perchScale = Number(args, 0, AllavoValleyStage.perchScale);
                    stage.Place();
                    return stage.Dump();
                case "thrust":
                    if (!stage || args.Length < 2) return "thrust side,state,seconds,holdAt[,growth,scale]";
                    // A side below 0.5 passes true and any other passes false; a missing seconds
                    // becomes 0, and a missing holdAt, growth or scale becomes -1; the state text
                    // goes through unparsed.
                    return stage.TryThrust(Number(args, 0, 0f) < 0.5f, args[1], Number(args, 2, 0f), Number(args, 3, -1f), Number(args, 4, -1f), Number(args, 5, -1f));
                case "reach":
                    // No stage check here, so the values change even off the title screen and
                    // nothing is placed again.
                    AllavoValleyStage.ballReach = Number(args, 0, AllavoValleyStage.ballReach);
                    AllavoValleyStage.stopGap = Number(args, 1, AllavoValleyStage.stopGap);
                    return $"ball reach {AllavoValleyStage.ballReach:F2}, stop gap {AllavoValleyStage.stopGap:F2}";
                case "fight":
                    if (!stage) return "no stage";
                    AllavoValleyStage.clashAt = new Vector2(Number(args, 0, AllavoValleyStage.clashAt.x), Number(args, 1, AllavoValleyStage.clashAt.y));
                    AllavoValleyStage.clashDistance = Number(args, 2, AllavoValleyStage.clashDistance);
                    AllavoValleyStage.clashTall = Number(args, 3, AllavoValleyStage.clashTall);
                    stage.Place();
                    return stage.Dump();
                default:
                {
                    // The report shows "none" without a menu controller and "-" for any part that
                    // is missing.
                    var inst = MainMenuController.instance;
                    var cam = inst ? inst.cameraTransform : null;
                    var mainCam = Camera.main;
                    return "scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name
                        + ", menu " + (inst ? (inst.currentMenuScreen ? inst.currentMenuScreen.name : "-") : "none")
                        + ", cam " + (cam ? cam.position.ToString("F2") + " " + cam.eulerAngles.ToString("F1") : "-")
                        + ", main camera " + (mainCam ? mainCam.name + " fov " + mainCam.fieldOfView.ToString("F1") + " at " + mainCam.transform.position.ToString("F2") : "-")
                        + ", pairs ready " + string.Join(",", Ready())
                        + (stage ? "\n" + stage.Dump() : "");
                }
            }
        }

        /// <summary>
        /// Reads with the invariant culture, so "1.5" parses the same on any system locale; an
        /// index past the end, or an unreadable token, gives the fallback.
        /// </summary>
        private static float Number(string[] parts, int index, float fallback)
            => parts.Length > index && float.TryParse(parts[index], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : fallback;
    }

    /// <summary>One clip on the plinth: the state, whether its pose rides the whole body or only the upper body over the idle, and how long — <see cref="holdAt"/> divides the wait around the hold that ball-side character ends on
    /// (0 = it starts there); <see cref="blend"/> is how slowly legs and hips give over to the next clip.</summary>
    public class ValleyClip
    {
        public string state;
        public bool fullBody;
        public float seconds, holdAt, blend;
        /// <summary>
        /// Only the state is required; by default seconds is 0, holdAt is -1, the pose rides the
        /// whole body, and blend is 0.08.
        /// </summary>
        public ValleyClip(string state, float seconds = 0f, float holdAt = -1f, bool fullBody = true, float blend = 0.08f)
        { this.state = state; this.seconds = seconds; this.holdAt = holdAt; this.fullBody = fullBody; this.blend = blend; }
    }
}
