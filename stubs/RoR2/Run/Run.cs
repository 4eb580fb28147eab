// Stand-in for the game's Run (RoR2): the running game (players, stages, rngs, clock, difficulty, artifacts) and how the host starts, advances and ends one.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace RoR2
{
    public class Run : NetworkBehaviour
    {
        public static Run instance;
        public static event Action<Run> onRunStartGlobal;
        public static event Action<Run> onRunDestroyGlobal;

        public ulong seed;
        public Xoroshiro128Plus stageRng, treasureRng;
        Xoroshiro128Plus runRNG, nextStageRng, stageRngGenerator;
        public DifficultyIndex selectedDifficulty = DifficultyIndex.Normal;
        public RuleBook ruleBook;
        public SceneDef nextStageScene;
        public readonly HashSet<ItemIndex> availableItems = new HashSet<ItemIndex>();
        public bool isRunStopwatchPaused;
        public float difficultyCoefficient = 1f, compensatedDifficultyCoefficient = 1f;
        public float ambientLevel = 1f;
        int _stageClearCount;
        float runStopwatch;
        Guid uniqueId;

        public int stageClearCount => _stageClearCount;
        public int NetworkstageClearCount { get => _stageClearCount; set => _stageClearCount = value; }
        public int loopClearCount => _stageClearCount / StageCount;
        public const int StageCount = 5;
        public int participatingPlayerCount => PlayerCharacterMasterController.instances.Count(p => p && p.isConnected);
        public int livingPlayerCount => PlayerCharacterMasterController.instances.Count(p => p && p.master && Alive(p.master.GetBody()));
        static bool Alive(CharacterBody body) => body && (!body.healthComponent || body.healthComponent.alive);

        public float GetRunStopwatch() => runStopwatch;
        public Guid GetUniqueId() => uniqueId;
        public int GetDifficultyScaledCost(int baseCost) => (int)(baseCost * Mathf.Pow(difficultyCoefficient, 1.25f));
        public bool IsExpansionEnabled(ExpansionDef expansion) => ruleBook == null || ruleBook.IsExpansionEnabled(expansion);

        // --- host side ------------------------------------------------------------------------

        // Starts a run hosted here: the run object, one player master per local user (bodies from bodyPrefab,
        // else from each profile's survivorPreference), the rule book (else the lobby's votes), then onRunStartGlobal.
        // With a scene, loads it as the first stage.
        public static Run Begin(GameObject bodyPrefab = null, SceneDef firstScene = null, ulong? seed = null,
            DifficultyIndex difficulty = DifficultyIndex.Normal, RuleBook ruleBook = null)
        {
            if (instance) EndRun();
            RoR2Application.Boot();
            NetworkServer.active = true;
            NetworkClient.active = true;
            LocalUserManager.EnsureNetworkUsers();

            var go = new GameObject("Run");
            DontDestroyOnLoad(go);
            var run = go.AddComponent<Run>();
            instance = run;
            run.seed = seed ?? (ulong)DateTime.UtcNow.Ticks;
            run.runRNG = new Xoroshiro128Plus(run.seed);
            run.nextStageRng = new Xoroshiro128Plus(run.runRNG.nextUlong);
            run.stageRngGenerator = new Xoroshiro128Plus(run.runRNG.nextUlong);
            var id = new byte[16];
            BitConverter.GetBytes(run.runRNG.nextUlong).CopyTo(id, 0);
            BitConverter.GetBytes(run.runRNG.nextUlong).CopyTo(id, 8);
            run.uniqueId = new Guid(id);
            run.selectedDifficulty = difficulty;
            run.stageRng = new Xoroshiro128Plus(run.stageRngGenerator.nextUlong);
            run.treasureRng = new Xoroshiro128Plus(run.stageRngGenerator.nextUlong);
            go.AddComponent<RunArtifactManager>();
            run.SetRuleBook(ruleBook ?? PreGameRuleVoteController.CreateRuleBookFromVotes());

            foreach (var user in LocalUserManager.readOnlyLocalUsersList)
                run.AddPlayer(user.currentNetworkUser, bodyPrefab ? bodyPrefab : BodyPrefabOf(user.userProfile));
            run.RecalculateDifficultyCoefficent();
            onRunStartGlobal?.Invoke(run);
            if (firstScene) run.AdvanceStage(firstScene);
            return run;
        }

        static GameObject BodyPrefabOf(UserProfile profile)
        {
            var survivor = profile?.survivorPreference != null ? SurvivorCatalog.FindSurvivorDef(profile.survivorPreference) : null;
            return survivor ? survivor.bodyPrefab : null;
        }

        // A player's master (kept across stages) with its body standing at the origin.
        public CharacterMaster AddPlayer(NetworkUser user, GameObject bodyPrefab)
        {
            var go = new GameObject("PlayerMaster", typeof(NetworkIdentity));
            DontDestroyOnLoad(go);
            go.AddComponent<Inventory>();
            var master = go.AddComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Player;
            master.bodyPrefab = bodyPrefab;
            var controller = go.AddComponent<PlayerCharacterMasterController>();
            controller.networkUser = user;
            if (user) user.master = master;
            NetworkServer.Spawn(go);
            master.SpawnBody(Vector3.zero, Quaternion.identity);
            return master;
        }

        public void SetRuleBook(RuleBook book)
        {
            ruleBook = book;
            On.RoR2.Run.CallOnRuleBookUpdated((self, b) => self.OnRuleBookUpdatedBody(b), this, book);
        }

        // The rule book decides which items the run can drop: every item whose expansion is on.
        void OnRuleBookUpdatedBody(RuleBook book)
        {
            availableItems.Clear();
            foreach (var item in ItemCatalog.allItemDefs)
                if (item && (!item.requiredExpansion || IsExpansionEnabled(item.requiredExpansion))) availableItems.Add(item.itemIndex);
        }

        // Ends the run: destroys its object and the players' masters and raises onRunDestroyGlobal.
        public static void EndRun()
        {
            var run = instance;
            if (!run) return;
            foreach (var controller in PlayerCharacterMasterController.instances.ToArray())
                if (controller && controller.master)
                {
                    controller.master.DestroyBody();
                    DestroyImmediate(controller.gameObject);
                }
            foreach (var user in NetworkUser.readOnlyInstancesList) user.master = null;
            instance = null;
            onRunDestroyGlobal?.Invoke(run);
            DestroyImmediate(run.gameObject);
        }

        // Goes to the next scene; leaving a real stage counts as clearing it.
        public void AdvanceStage(SceneDef nextScene) => On.RoR2.Run.CallAdvanceStage((self, next) => self.AdvanceStageBody(next), this, nextScene);

        void AdvanceStageBody(SceneDef nextScene)
        {
            if (Stage.instance && Stage.instance.sceneDef && Stage.instance.sceneDef.sceneType == SceneType.Stage)
                _stageClearCount++;
            RecalculateDifficultyCoefficent();
            if (!nextScene) return;
            SceneManager.LoadScene(nextScene.cachedName);
            OnServerSceneChanged(nextScene.cachedName);
        }

        public void OnServerSceneChanged(string sceneName) => On.RoR2.Run.CallOnServerSceneChanged((self, n) => self.OnServerSceneChangedBody(n), this, sceneName);

        // The new scene gets its SceneInfo (if it built none), fresh stage rngs and a Stage; the Stage begins on its Start.
        void OnServerSceneChangedBody(string sceneName)
        {
            var def = SceneCatalog.GetSceneDefFromSceneName(sceneName);
            FadeToBlackManager.ForceFullBlack();
            if (!SceneInfo.instance)
            {
                var info = new GameObject("SceneInfo").AddComponent<SceneInfo>();
                info.sceneDef = def;
            }
            stageRng = new Xoroshiro128Plus(stageRngGenerator.nextUlong);
            treasureRng = new Xoroshiro128Plus(stageRngGenerator.nextUlong);
            nextStageScene = PickNextStageScene(def);
            var stageObject = new GameObject("Stage");
            stageObject.SetActive(false);
            stageObject.AddComponent<Stage>().sceneDef = def;
            stageObject.SetActive(true);
        }

        // The next stage: one of the scene's destinations, else a stage of the next order (after the last order, the first).
        SceneDef PickNextStageScene(SceneDef current)
        {
            var choices = current && current.destinations != null ? current.destinations.Where(d => d).ToList() : new List<SceneDef>();
            if (choices.Count == 0)
            {
                var stages = SceneCatalog.allSceneDefs.Where(d => d && d.sceneType == SceneType.Stage).ToList();
                int order = current && current.sceneType == SceneType.Stage ? current.stageOrder : _stageClearCount % StageCount;
                choices = stages.Where(d => d.stageOrder == order + 1).ToList();
                if (choices.Count == 0) choices = stages.Where(d => d.stageOrder == 1).ToList();
            }
            return choices.Count > 0 ? choices[nextStageRng.RangeInt(0, choices.Count)] : null;
        }

        void FixedUpdate()
        {
            if (!isRunStopwatchPaused) runStopwatch += Time.fixedDeltaTime;
            RecalculateDifficultyCoefficent();
        }

        // Difficulty grows with players, minutes played (by the difficulty's scaling) and stages cleared.
        void RecalculateDifficultyCoefficent()
        {
            float players = Mathf.Max(1, participatingPlayerCount);
            float scaling = DifficultyCatalog.GetDifficultyDef(selectedDifficulty)?.scalingValue ?? 2f;
            float playerFactor = 1f + 0.3f * (players - 1f);
            float timeFactor = 0.0506f * scaling * Mathf.Pow(players, 0.2f);
            float stageFactor = Mathf.Pow(1.15f, _stageClearCount);
            compensatedDifficultyCoefficient = (playerFactor + timeFactor * runStopwatch / 60f) * stageFactor;
            difficultyCoefficient = compensatedDifficultyCoefficient;
            ambientLevel = Mathf.Min((compensatedDifficultyCoefficient - playerFactor) / 0.33f + 1f, 99f);
        }
    }

    // The artifacts switched on for the current run (it lives on the run's object).
    public class RunArtifactManager : MonoBehaviour
    {
        public static RunArtifactManager instance;
        readonly HashSet<ArtifactDef> enabled = new HashSet<ArtifactDef>();

        void OnEnable() => instance = this;
        void OnDisable() { if (instance == this) instance = null; }

        public bool IsArtifactEnabled(ArtifactDef artifact) => artifact && enabled.Contains(artifact);

        /// <summary>
        /// Turning an artifact on or off here only changes the set and raises nothing, whereas
        /// RoR2's RunArtifactManager also raises its onArtifactEnabledGlobal or
        /// onArtifactDisabledGlobal event.
        /// </summary>
        public void SetArtifactEnabledServer(ArtifactDef artifact, bool on)
        {
            if (!artifact) return;
            if (on) enabled.Add(artifact); else enabled.Remove(artifact);
        }
    }

    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard, Eclipse1, Eclipse2, Eclipse3, Eclipse4, Eclipse5, Eclipse6, Eclipse7, Eclipse8, Count }

    public class DifficultyDef
    {
        public float scalingValue;
        public DifficultyDef(float scalingValue) { this.scalingValue = scalingValue; }
    }

    public static class DifficultyCatalog
    {
        static readonly DifficultyDef[] defs = Enumerable.Range(0, (int)DifficultyIndex.Count)
            .Select(i => new DifficultyDef(i == 0 ? 1f : i == 1 ? 2f : 3f)).ToArray();
        public static DifficultyDef GetDifficultyDef(DifficultyIndex index) => index >= 0 && index < DifficultyIndex.Count ? defs[(int)index] : null;
    }
}
