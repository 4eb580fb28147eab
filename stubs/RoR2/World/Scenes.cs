// Stand-in for RoR2's scenes, music and unlockables (the game): SceneDef/SceneCatalog, MusicTrackDef/MusicTrackCatalog/MusicController, UnlockableDef/UnlockableCatalog, UnlockPickup.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace RoR2
{
    /// <summary>
    /// SceneCatalog.mostRecentSceneDef here looks up the active scene each time it is read; the
    /// game's catalog stores it when the active scene changes.
    /// </summary>
    public enum SceneIndex { Invalid = -1 }
    public enum SceneType { Invalid = -1, Menu, Stage, Cutscene, Intermission, UntimedStage }

    public class SceneDef : ScriptableObject
    {
        public SceneIndex sceneDefIndex = SceneIndex.Invalid;
        public string cachedName;
        public SceneType sceneType;
        public bool isOfflineScene;
        public int stageOrder;
        public string nameToken, subtitleToken, loreToken, portalSelectionMessageString;
        public bool shouldIncludeInLogbook, validForRandomSelection = true, isFinalStage;
        public Texture previewTexture;
        public Color environmentColor = Color.white;
        public ExpansionDef requiredExpansion;
        public MusicTrackDef mainTrack, bossTrack;
        public AssetReference portalMaterialReference;
        public SceneDef[] destinations = new SceneDef[0];
    }

    public static class SceneCatalog
    {
        static SceneDef[] defs = new SceneDef[0];
        static SceneDef lastKnown;

        public static IEnumerable<SceneDef> allSceneDefs => defs;

        // The def of the active scene; after a scene without a def, the last one that had one.
        public static SceneDef mostRecentSceneDef
        {
            get
            {
                var now = GetSceneDefFromSceneName(SceneManager.GetActiveScene().name);
                if (now) lastKnown = now;
                return lastKnown ? lastKnown : null;
            }
        }

        public static void SetSceneDefs(SceneDef[] scenes)
        {
            foreach (var d in defs) if (d) d.sceneDefIndex = SceneIndex.Invalid;
            defs = (scenes ?? new SceneDef[0]).Where(d => d).ToArray();
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].sceneDefIndex = (SceneIndex)i;
                if (string.IsNullOrEmpty(defs[i].cachedName)) defs[i].cachedName = defs[i].name;
            }
        }

        public static SceneDef FindSceneDef(string name) => name == null ? null : Array.Find(defs, d => d && d.cachedName == name);
        public static SceneDef GetSceneDefFromSceneName(string sceneName) => FindSceneDef(sceneName);

    }

    public class MusicTrackDef : ScriptableObject
    {
        // A Wwise state the track sets when it plays.
        public class State { public string Name; }

        public string cachedName;
        public State[] states = new State[0];
        [TextArea] public string comment;
    }

    public static class MusicTrackCatalog
    {
        static MusicTrackDef[] musicTrackDefs = new MusicTrackDef[0];

        public static void SetMusicTrackDefs(MusicTrackDef[] tracks)
        {
            musicTrackDefs = (tracks ?? new MusicTrackDef[0]).Where(t => t).ToArray();
            foreach (var t in musicTrackDefs) if (string.IsNullOrEmpty(t.cachedName)) t.cachedName = t.name;
        }

        public static MusicTrackDef FindMusicTrackDef(string name) => name == null ? null : Array.Find(musicTrackDefs, t => t && t.cachedName == name);

    }

    // Chooses the track to play each frame: the stage's, its boss track while a boss bar is up, then whatever pickTrackHook says.
    public class MusicController : MonoBehaviour
    {
        public delegate void PickTrackDelegate(MusicController musicController, ref MusicTrackDef newTrack);
        public static event PickTrackDelegate pickTrackHook;
        public static MusicController instance;
        public MusicTrackDef currentTrack { get; private set; }

        void OnEnable() => instance = this;
        void OnDisable() { if (instance == this) instance = null; }

        public MusicTrackDef PickCurrentTrack()
        {
            var scene = SceneCatalog.mostRecentSceneDef;
            MusicTrackDef track = scene ? scene.mainTrack : null;
            if (scene && scene.bossTrack && InstanceTracker.GetInstancesList<BossGroup>().Any(g => g && g.shouldDisplayHealthBarOnHud && g.combatSquad && g.combatSquad.memberCount > 0))
                track = scene.bossTrack;
            pickTrackHook?.Invoke(this, ref track);
            return track;
        }

        void Update()
        {
            // Here the chosen track is only stored in currentTrack and nothing is played. The
            // game's controller also applies a changed track's states to the sound engine.
            currentTrack = PickCurrentTrack();
        }
    }

    public enum UnlockableIndex { None = -1 }

    public class UnlockableDef : ScriptableObject
    {
        public UnlockableIndex index = UnlockableIndex.None;
        public string cachedName, nameToken;
    }

    public static class UnlockableCatalog
    {
        static UnlockableDef[] defs = new UnlockableDef[0];

        public static void SetUnlockableDefs(UnlockableDef[] unlockables)
        {
            foreach (var d in defs) if (d) d.index = UnlockableIndex.None;
            defs = (unlockables ?? new UnlockableDef[0]).Where(d => d).ToArray();
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].index = (UnlockableIndex)i;
                if (string.IsNullOrEmpty(defs[i].cachedName)) defs[i].cachedName = defs[i].name;
            }
        }

        public static UnlockableDef GetUnlockableDef(string name) => name == null ? null : Array.Find(defs, d => d && d.cachedName == name);

    }

    // A logbook card lying in the world: whoever takes it unlocks its unlockable.
    public class UnlockPickup : MonoBehaviour
    {
        public UnlockableDef unlockableDef;
        public static event Action<UnlockableDef, CharacterBody> onUnlockGranted;
        bool consumed;

        // Taken by a body: the unlock is granted once and the card goes away.
        public void GrantPickup(CharacterBody body)
        {
            if (consumed || !unlockableDef) return;
            consumed = true;
            // Nothing is unlocked here. The grant is only announced through onUnlockGranted, so
            // only a listener can make it take effect. The game's pickup grants the unlockable to
            // the run's players itself.
            onUnlockGranted?.Invoke(unlockableDef, body);
            Destroy(gameObject);
        }
    }
}
