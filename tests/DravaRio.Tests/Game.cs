// The test harness: one game per test process, started as the host starts it (the stand-in loader with
// the test output as its plugins folder, then the game's boot), and small helpers the tests share.
using System;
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
    }
}
