/*
 * Holds the Japanese-voice toggle, bound by Init to the "Voices" section of the BepInEx config,
 * with English as the default.
 */
using BepInEx.Configuration;

namespace DravaRio
{
    public static class AllavoVoices
    {
        public static ConfigEntry<bool> japanese;

        /// <summary>
        /// Reads false until Init has bound the entry.
        /// </summary>
        public static bool Japanese => japanese is not null && japanese.Value;

        internal static void Init(ConfigFile config)
        {
            japanese = config.Bind("Voices", "Japanese voices", false,
                "Every character of the Naruto mods says his Naruto Storm 4 lines in Japanese (off: in English). The title screen's switch flips it");
        }
    }
}
