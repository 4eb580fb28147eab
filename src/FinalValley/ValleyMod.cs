/*
 * Sets the add-on up when the plugin loads. It starts logging first so the later parts can log,
 * opens the add-on's own config file and binds the stage settings, then starts each part in turn,
 * handing the same config to ValleyLook.
 */
using BepInEx;
using BepInEx.Configuration;

namespace DravaRio.FinalValley
{
    internal static class ValleyMod
    {
        /// <summary>
        /// Also names the config file, so changing it moves players' settings to a new file.
        /// </summary>
        internal const string MODUID = "com.Quanenia.FinalValley";
        /// <summary>
        /// The directory that holds the plugin's assembly.
        /// </summary>
        internal static string folder;
        internal static ConfigFile config;
        internal static ConfigEntry<bool> empty;
        internal static ConfigEntry<float> sealChance;
        internal static ConfigEntry<string> music, bossMusic;

        internal static void Init(BepInEx.PluginInfo info)
        {
            Log.Init(BepInEx.Logging.Logger.CreateLogSource("FinalValley"));
            folder = System.IO.Path.GetDirectoryName(info.Location);
            // Passing true saves the file as soon as it is created, so players see every setting
            // with its default.
            config = new ConfigFile(System.IO.Path.Combine(BepInEx.Paths.ConfigPath, MODUID + ".cfg"), true);
            // The range keeps this value between 0 and 1.
            sealChance = config.Bind("Stage", "Seal chance per loop", 1f,
                new ConfigDescription("How often a loop has a Seal of Confrontation, the way into the Final Valley, on its 3rd or 4th stage at random (0-1; the host's setting counts)",
                    new AcceptableValueRange<float>(0f, 1f)));
            empty = config.Bind("Stage", "Empty valley", false,
                "Map test: the valley alone, no monsters, no chests, no seal on the pillar, its way out from the start. Off = the valley as it is played: its prelude, then the duel (the host's setting counts)");
            music = config.Bind("Stage", "Music", "muSong13",
                "The valley's music: a track of the game's music catalog (the console's fv_music lists them and tries one). Empty = the vanilla stage's of the same number");
            bossMusic = config.Bind("Stage", "Boss music", "muSong16",
                "The music once the teleporter's boss comes (as above)");
            // Each part starts only after every setting is bound, since they read these fields.
            ValleyLook.Init(config);
            ValleyContent.Init();
            ValleyPortal.Init();
            ValleySeal.Init();
            ValleyDuel.Init();
            ValleyStage.Init();
            ValleyMonsters.Init();
            ValleyRoutes.Init();
            ValleyNodes.Init();
            ValleyLog.Init();
            DravaRio.Ichiraku.IchirakuStand.Init();
        }
    }
}
