using BepInEx.Configuration;
using RoR2;
using RoR2.UI.MainMenu;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DravaRio
{
    // The title screen scene: pairs of characters standing on statues, which clash now and then.
    public static class AllavoValley
    {
        public const string Shippuden = "Shippuden", Sage = "Sage", SixPaths = "SixPaths";

        // The pairs, in the order they take their turn on the statues.
        internal static readonly string[] pairOrder = { Shippuden, Sage, SixPaths };
        private class Half
        {
            public Func<AllavoValleyActor> make;
        }
        private static readonly Dictionary<string, Half[]> pairs = new Dictionary<string, Half[]>();

        public static ConfigEntry<bool> clashOn;   // does the pair on the statues clash now and then, or just stand there
        public static ConfigEntry<bool> shownOn;   // are the statues shown at all

        // The pairs both of whose halves are known.
        internal static List<string> Ready()
        {
            List<string> ready = new List<string>();
            foreach (string pair in pairOrder)
            {
                Half[] halves;
                if (pairs.TryGetValue(pair, out halves) && halves[0] != null && halves[1] != null) ready.Add(pair);
            }
            return ready;
        }

        // The pair the statues start on this session: the one after the one that opened last session,
        // kept in the mod's config file
        public static ConfigEntry<string> lastOpening;
        private static int onStatues = -1;
        internal static string OnStatues(List<string> ready)
        {
            if (ready.Count == 0) return null;
            if (onStatues < 0)
            {
                onStatues = NextReady(Array.IndexOf(pairOrder, lastOpening.Value), ready);
                lastOpening.Value = pairOrder[onStatues];
                Log.Info("Valley: this session opens with " + pairOrder[onStatues]);
            }
            else if (!ready.Contains(pairOrder[onStatues])) onStatues = NextReady(onStatues, ready);
            return pairOrder[onStatues];
        }
        internal static string Next(List<string> ready)
        {
            if (ready.Count == 0) return null;
            onStatues = NextReady(onStatues, ready);
            return pairOrder[onStatues];
        }
        private static int NextReady(int from, List<string> ready)
        {
            for (int step = 1; step <= pairOrder.Length; step++)
            {
                int candidate = ((from + step) % pairOrder.Length + pairOrder.Length) % pairOrder.Length;
                if (ready.Contains(pairOrder[candidate])) return candidate;
            }
            return 0;   // Ready() cannot be empty here, but be safe
        }

        // The timing of one run, in seconds
        public const float vanishAt = 0f;
        public const float enterAt = 0.3f;
        public const float reachAt = 1.45f;
        public const float stopAt = 1.9f;
        public const float meetAt = 1.95f;
        public const float burstAt = 3.5f;
        public const float goneAt = 3.5f;
        public const float duration = 3.9f;

        // The waits before the first run and between runs, in seconds
        public const float firstWait = 10f;
        public const float nextWait = 40f;
        internal static void Init(ConfigFile config)
        {
            clashOn = config.Bind("Valley", "Final Valley clash", true, "On the title screen, the pair on the Final Valley's statues clashes now and then (off: they just stand there)");
            shownOn = config.Bind("Valley", "Final Valley shown", true, "On the title screen, the Final Valley's statues with Naruto and Sasuke on them (off: none of it shows)");
            lastOpening = config.Bind("Valley", "Last opening pair", "", "Kept by the mod: the pair that stood on the statues first last session (the next session opens with the one after it)");
            SceneManager.activeSceneChanged += (previous, next) => { if (next.name == "title") AllavoValleyStage.Open(); };
            AllavoValleyMenu.Init();
        }

        // The debug tools' "valley" line
        public static string Lab(string what)
        {
            AllavoValleyStage here = AllavoValleyStage.current;
            string[] parts = (what ?? "").Split(new char[] { ' ', ':' });
            string[] args = parts.Length > 1 ? parts[1].Split(',') : new string[0];
            switch (parts[0])
            {
                case "clash":   // run the clash now
                    if (!here) return "no stage";
                    here.ClashNow();
                    return "clash";
                case "next":    // swap the pair on the statues now
                    if (!here) return "no stage";
                    here.NextPair();
                    return "pair " + here.PairName;
                case "probe":
                    return AllavoValleyStage.Probe();
                case "statues": // place the statues by hand and read the setup back: statues x,y,distance,tall,yaw,buried,apart
                    if (!here) return "no stage";
                    AllavoValleyStage.statuesAt = new Vector2(Number(args, 0, AllavoValleyStage.statuesAt.x), Number(args, 1, AllavoValleyStage.statuesAt.y));
                    AllavoValleyStage.statuesDistance = Number(args, 2, AllavoValleyStage.statuesDistance);
                    AllavoValleyStage.statuesTall = Number(args, 3, AllavoValleyStage.statuesTall);
                    AllavoValleyStage.statuesYaw = Number(args, 4, AllavoValleyStage.statuesYaw);
                    AllavoValleyStage.statuesBuried = Number(args, 5, AllavoValleyStage.statuesBuried);
                    AllavoValleyStage.statuesApart = Number(args, 6, AllavoValleyStage.statuesApart);
                    here.Place();
                    return here.Dump();
                case "perch":   // set the perch scale and read the setup back
                    if (!here) return "no stage";
                    AllavoValleyStage.perchScale = Number(args, 0, AllavoValleyStage.perchScale);
                    here.Place();
                    return here.Dump();
                case "thrust":  // test an attack pose: side,state,seconds,holdAt[,growth,scale]
                    if (!here || args.Length < 2) return "thrust side,state,seconds,holdAt[,growth,scale]";
                    return here.TryThrust(Number(args, 0, 0) < 0.5f, args[1], Number(args, 2, 0), Number(args, 3, -1), Number(args, 4, -1), Number(args, 5, -1));
                case "reach":   // set the ball's reach and the stop gap, and read them back
                    AllavoValleyStage.ballReach = Number(args, 0, AllavoValleyStage.ballReach);
                    AllavoValleyStage.stopGap = Number(args, 1, AllavoValleyStage.stopGap);
                    return string.Format("ball reach {0:F2}, stop gap {1:F2}", AllavoValleyStage.ballReach, AllavoValleyStage.stopGap);
                case "fight":   // put the clash point by hand and read the setup back: fight x,y,distance,tall
                    if (!here) return "no stage";
                    AllavoValleyStage.clashAt = new Vector2(Number(args, 0, AllavoValleyStage.clashAt.x), Number(args, 1, AllavoValleyStage.clashAt.y));
                    AllavoValleyStage.clashDistance = Number(args, 2, AllavoValleyStage.clashDistance);
                    AllavoValleyStage.clashTall = Number(args, 3, AllavoValleyStage.clashTall);
                    here.Place();
                    return here.Dump();
                default:        // the scene, the menu, the cameras and the pairs ready
                    MainMenuController menu = MainMenuController.instance;
                    Transform watched = menu ? menu.cameraTransform : null;
                    Camera scene = Camera.main;
                    return "scene " + SceneManager.GetActiveScene().name
                        + ", menu " + (menu ? (menu.currentMenuScreen ? menu.currentMenuScreen.name : "-") : "none")
                        + ", cam " + (watched ? watched.position.ToString("F2") + " " + watched.eulerAngles.ToString("F1") : "-")
                        + ", main camera " + (scene ? (scene.name + " fov " + scene.fieldOfView.ToString("F1") + " at " + scene.transform.position.ToString("F2")) : "-")
                        + ", pairs ready " + string.Join(",", Ready())
                        + (here ? "\n" + here.Dump() : "");
            }
        }

        // A number from a lab line's arguments, or the fallback where it is missing or malformed
        private static float Number(string[] parts, int index, float fallback)
        {
            float value;
            return parts.Length > index && float.TryParse(parts[index], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : fallback;
        }
    }
}
