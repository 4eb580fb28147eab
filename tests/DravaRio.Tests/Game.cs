// The test harness: one game per test process, started as the host starts it (the stand-in loader with
// the test output as its plugins folder, then the game's boot), and small helpers the tests share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx.Bootstrap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DravaRio.Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    public sealed class GameFixture
    {
        public GameFixture() => TheGame.Boot();
    }

    public static class TheGame
    {
        // The folder holding BepInEx/ (config), made fresh for each test process.
        public static string Root { get; private set; }
        static readonly StringWriter printed = new StringWriter();
        static bool booted;

        // Everything written to the console (logs, Debug.Log, console output) since the boot began.
        public static string Log { get { lock (printed) return printed.ToString(); } }

        public static void Boot()
        {
            if (booted) return;
            booted = true;
            Console.SetOut(TextWriter.Synchronized(printed));
            Root = Path.Combine(AppContext.BaseDirectory, "game");
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            // The player's saved profile, kept under an old body name (StartTests).
            Directory.CreateDirectory(Path.Combine(Root, "UserProfiles"));
            File.WriteAllText(Path.Combine(Root, "UserProfiles", "Player.xml"), "<UserProfile><name>Player</name><loadout>HakuBody:1</loadout></UserProfile>");
            // The plug-in dlls as this process binds them, so the loader finds these same copies.
            _ = typeof(AllavoPlugin).Assembly;
            _ = typeof(Sibling.ExamplePlugin).Assembly;
            Chainloader.Start(AppContext.BaseDirectory, Root);
            StandIn.Game.Boot();
        }

        // A file of BepInEx/config.
        public static string ConfigFile(string name) => Path.Combine(Root, "BepInEx", "config", name);

        // A .cfg file's values by "Section.Key".
        public static Dictionary<string, string> Cfg(string file = "com.Quanenia.DravaRio.cfg")
        {
            var values = new Dictionary<string, string>();
            string section = "";
            foreach (var line in File.ReadAllLines(ConfigFile(file)))
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && line.IndexOf(" = ") is int at && at > 0) values[section + "." + line.Substring(0, at)] = line.Substring(at + 3);
            return values;
        }

        // What the action printed (the frames after a console line included).
        public static string Printed(Action action)
        {
            int from = Log.Length;
            action();
            return Log.Substring(from);
        }

        // A console line as the host runs it (console commands, set_scene, host verbs), and what it printed.
        public static string Run(string line) => Printed(() => StandIn.Game.RunLine(line));

        public static string Scene(string name) => Run("set_scene " + name);

        public static void Frames(int count = 1)
        {
            for (int i = 0; i < count; i++) StandIn.Engine.Step();
        }

        public static void Wait(float seconds) => StandIn.Engine.Run(seconds);

        // The local player's body.
        public static RoR2.CharacterBody Player => RoR2.PlayerCharacterMasterController.instances[0].master.GetBody();

        // A new run as the example's Naruto (the Allavo expansion on if asked, seeded if a seed is given), on that
        // stage (none: the run waits on the title); the player's body.
        public static RoR2.CharacterBody StartRun(string stage = "golemplains", bool expansion = false, ulong? seed = null)
        {
            Run("run_end");
            RoR2.RuleBook book = null;
            if (expansion) (book = new RoR2.RuleBook()).ApplyChoice(AllavoExpansion.def.enabledChoice);
            RoR2.Run.Begin(Allavo.OwnBodyPrefab(Allavo.NarutoSixPaths), seed: seed, ruleBook: book);
            if (stage != null) Scene(stage);
            return Player;
        }

        // Into the Final Valley (its placeholder scene) through the seal's way (fv_valley) with the seal's mark, from
        // the run going, else from the plains of a new one; what it printed.
        public static string Valley(string mark = "sun")
        {
            if (!RoR2.Run.instance) StartRun();
            return Run("fv_valley " + mark);
        }
    }
}
