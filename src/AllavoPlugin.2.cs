/*
 * Entry point of the plugin. Awake keeps the instance, binds the combo key (default C) and then
 * initializes each subsystem in a fixed order. Update forwards every frame to AllavoInput. The
 * attributes require the networking and damage APIs plus one other plugin, and they demand that
 * every player runs the same mod version.
 */
using BepInEx;
using BepInEx.Configuration;
using R2API.Utils;
using UnityEngine;

namespace DravaRio
{
    // "Allavo": combos between two members of the same party. Pressing the combo key
    // near a partner, both within a second, starts a combo both bodies perform.
    [BepInDependency( R2API.Networking.NetworkingAPI.PluginGUID )]
    [BepInDependency( R2API.DamageAPI.PluginGUID )]
    [BepInDependency( "pseudopulse.Survariants" )]
    [BepInPlugin( MODUID, MODNAME, MODVERSION )]
    [NetworkCompatibility( CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion )]
    public class AllavoPlugin : BaseUnityPlugin
    {
        public const string MODNAME = "DravaRio";
        public const string MODVERSION = "0.16.0";
        public const string MODUID = "com.Quanenia." + MODNAME;

        public static AllavoPlugin instance;

        public static ConfigEntry<KeyboardShortcut> comboKey;

        private void Awake()
        {
            instance = this;
            Log.Init( Logger );
            comboKey = Config.Bind( "Allavo", "Allavo combo key", new KeyboardShortcut( KeyCode.C ), "Pressed by two partners at once (within a second), close to each other" );

            // The voices and valley setups also receive the config file, so they can bind their
            // own entries beside the combo key.
            AllavoVoices.Init( Config );
            Allavo.Init();
            AllavoMarks.Init();
            AllavoNet.Init();
            AllavoDirector.Init();
            AllavoLobby.Init();
            AllavoSkillList.Init();
            AllavoEntrance.Init();
            AllavoValley.Init( Config );
            AllavoVariants.Init();
        }

        private void Update() => AllavoInput.Update();
    }
}
