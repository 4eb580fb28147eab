/*
 * Holds the voice language as a BepInEx config entry bound by Init; Japanese reads it and stays
 * false until Init has run.
 */
using BepInEx.Configuration;

namespace DravaRio
{
    // the voice language setting: Japanese or English lines
    public static class AllavoVoices
    {
        public static ConfigEntry<bool> japanese;
        public static bool Japanese => japanese != null && japanese.Value;

        internal static void Init(ConfigFile config)
        {
            japanese = config.Bind("Voices", "Japanese voices", false,
                "Every character of the Naruto mods says his Naruto Storm 4 lines in Japanese (off: in English). The title screen's switch flips it");
        }
    }
}
