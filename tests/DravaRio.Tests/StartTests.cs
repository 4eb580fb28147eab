// The start: the loader wakes DravaRio beside the example, the saved profile, settings, console commands, Update (the title valley: TitleTests).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RoR2;
using UnityEngine;
using Xunit;

namespace DravaRio.Tests
{
    /// <summary>
    /// Tests in the "Game" collection share one running game, and xUnit runs them one after another
    /// rather than in parallel, so each test can change global settings and put them back.
    /// </summary>
    [Collection("Game")]
    public class StartTests
    {
        [Fact]
        public void AwakePassesTheGateAndBindsTheDefaults()
        {
            // A set instance shows the plugin's Awake ran to its end; the checks after it read
            // each default both through the bound entry and as the text written to the config
            // file.
            Assert.NotNull(AllavoPlugin.instance);
            Assert.Equal(KeyCode.C, AllavoPlugin.comboKey.Value.MainKey);
            // Cfg gives "Section.Key" keys with the raw text of each value, so booleans are
            // compared as "true" or "false" and numbers as they are printed, such as "1.15".
            var cfg = TheGame.Cfg();
            Assert.Equal("C", cfg["Allavo.Allavo combo key"]);
            Assert.Equal("true", cfg["Allavo.Receive gifts"]);
            Assert.Equal("false", cfg["Voices.Japanese voices"]);
            Assert.Equal("true", cfg["Valley.Final Valley clash"]);
            Assert.Equal("true", cfg["Valley.Final Valley shown"]);
            Assert.Equal("F1", cfg["Tutorial.Tutorial key"]);
            Assert.Equal("true", cfg["Tutorial.Show the scroll the first time"]);
            Assert.Equal("false", cfg["Allavo.Expansion on"]);
            // The valley stage keeps its settings in a config file of its own, so that file is
            // read by name.
            var valley = TheGame.Cfg("com.Quanenia.FinalValley.cfg");
            Assert.Equal("1", valley["Stage.Seal chance per loop"]);
            Assert.Equal("false", valley["Stage.Empty valley"]);
            Assert.Equal("muSong13", valley["Stage.Music"]);
            Assert.Equal("muSong16", valley["Stage.Boss music"]);
            Assert.Equal("1.15", valley["Look.Sun intensity"]);
        }

        [Fact]
        public void TheSavedProfileSignsInWithItsOldBodyNamesRenamed()
        {
            var profile = StandIn.Game.user.userProfile;
            // Name and loadout are compared as one tuple so a failure shows both; the loadout must
            // hold the body name as it reads after renaming.
            Assert.Equal(("Player", "QuaneniaHakuBody:1"), (profile.name, profile.values["loadout"]));
        }

        [Fact]
        public void EveryConCommandIsRegistered()
        {
            // Every type in the plugin assembly is scanned for static methods, public or not,
            // declared on that type itself, and each ConCommand attribute adds its command name,
            // so a method with two attributes gives two names.
            var names = typeof(AllavoPlugin).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .SelectMany(m => m.GetCustomAttributes<ConCommandAttribute>()).Select(a => a.commandName).ToList();
            // Guards the scan itself: Assert.All over an empty list would pass.
            Assert.Contains("allavo_rivals", names);
            // Console.Find gives null for a name the console never registered.
            Assert.All(names, n => Assert.NotNull(RoR2.Console.Find(n)));
        }

        /// <summary>
        /// Filled by the Harmony prefix; it is static because a prefix given to HarmonyMethod runs
        /// as a static method.
        /// </summary>
        static readonly List<string> updates = new List<string>();
        /// <summary>
        /// Harmony fills __originalMethod with the patched method, so each call records the class
        /// whose Update ran, in call order.
        /// </summary>
        static void Record(MethodBase __originalMethod) => updates.Add(__originalMethod.DeclaringType.Name);

        [Fact]
        public void UpdateRunsTheFivePerFrameUpdates()
        {
            // The sequence check means all five must run exactly once in one frame, and in this
            // order.
            string[] five = { "AllavoInput", "AllavoFeel", "AllavoTutorial", "AllavoNetWatch", "AllavoTeamUpHud" };
            var harmony = new Harmony("tests.start.update");
            foreach (var type in five)
                harmony.Patch(AccessTools.Method(typeof(AllavoPlugin).Assembly.GetType("DravaRio." + type), "Update"),
                    prefix: new HarmonyMethod(typeof(StartTests), nameof(Record)));
            // The finally removes the patches even when the assert fails, so later tests in the
            // collection run the plain Update methods.
            try
            {
                updates.Clear();
                TheGame.Frames(1);
                Assert.Equal(five, updates);
            }
            finally { harmony.UnpatchAll("tests.start.update"); }
        }
    }
}
