/*
 * Entry point of the mod. When the plugin loader wakes it, it stores itself in a static instance
 * and asks the tester gate whether to go on. If so, it binds two settings and starts every
 * subsystem in a fixed sequence, passing the configuration to those that bind their own settings.
 * Beyond that it keeps no state; each frame it hands off to the per-frame updates of input, feel,
 * tutorial, network watch and the team-up display.
 */
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using HG;
using KinematicCharacterController;
using DravaRio.FinalValley;
using DravaRio.Ichiraku;
using R2API.Networking;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using RoR2.Networking;
using RoR2.Skills;
using RoR2.UI;
using RoR2.UI.MainMenu;
using Rewired;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static DravaRio.AllavoExpansion;
using static DravaRio.AllavoReactions;
using static RoR2.Networking.GameNetworkManager;
// The game's console registers [ConCommand] methods only from assemblies marked so.
[assembly: HG.Reflection.SearchableAttribute.OptIn]
namespace DravaRio
{
    /// <summary>
    /// The loader will not start this plugin without these four hard dependencies, and it loads
    /// them first. The compatibility attribute requires every player in a lobby to run the mod at
    /// the same version, since team-ups and rivals send custom messages that both ends must read
    /// the same way.
    /// </summary>
    [BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.damagetype", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("pseudopulse.Survariants", BepInDependency.DependencyFlags.HardDependency)]
    [R2API.Utils.NetworkCompatibility(R2API.Utils.CompatibilityLevel.EveryoneMustHaveMod, R2API.Utils.VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class AllavoPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.Quanenia.DravaRio";
        public const string MODNAME = "DravaRio";
        public const string MODVERSION = "0.40.1";
        public static AllavoPlugin instance;
        public static ConfigEntry<KeyboardShortcut> comboKey;
        //whether the gifts our teammates send us, Naruto's clones or Madara's armor, reach us; also switchable in the ALLAVO panel
        public static ConfigEntry<bool> receiveGifts;

        void Awake()
        {
            // The instance is set before the gate, so it exists even when the gate stops
            // everything after it.
            instance = this;

            // When the gate refuses, the method returns before logging is set up and before any
            // setting or subsystem exists.
            if (!TesterGate.Allowed(Logger)) return;

            Log.Init(Logger);
            //the combo: two partners pressing this one together, within a second of each other
            comboKey = Config.Bind("Allavo", "Allavo combo key", new KeyboardShortcut(KeyCode.C),
                               "Pressed by two partners at once (within a second), close to each other");

            receiveGifts = Config.Bind("Allavo", "Receive gifts", true,
                                       "Whether the Allavo gifts of your allies (Naruto's escort clones, Madara's Susanoo armor...) reach you. Also switched in the ALLAVO panel");

            AllavoVoices.Init(Config);


            Allavo.Init();

            AllavoMarks.Init();

            AllavoKit.Init();
            AllavoGifts.Init();

            AllavoNet.Init();

            AllavoDirector.Init();
            AllavoLobby.Init();

            AllavoSkillList.Init();

            AllavoEntrance.Init();


            //the rival of every pair a mod brings
            AllavoRivals.Init();


            AllavoExpansion.Init(Config);

            AllavoTier.Init();
            ValleyMod.Init(Info);

            AllavoValley.Init(Config);

            AllavoVariants.Init();

            AllavoFeel.Init();

            AllavoTutorial.Init(Config);

            AllavoNetWatch.Init();


            //team-ups: two bonded partners doing things together
            AllavoReactions.Init();


        }


        /// <summary>
        /// Unity calls this once per frame after Awake, and the five updates always run in this
        /// order.
        /// </summary>
        void Update() { AllavoInput.Update(); AllavoFeel.Update(); AllavoTutorial.Update(); AllavoNetWatch.Update(); AllavoTeamUpHud.Update(); }



    }
}
