// Stand-in for the game's stage objects (RoR2): Stage (events of a stage beginning), SceneInfo, ClassicStageInfo, MapZone.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class Stage : NetworkBehaviour
    {
        public static Stage instance;
        public static event Action<Stage> onStageStartGlobal;
        public static event Action<Stage> onServerStageBegin;

        public SceneDef sceneDef;
        public bool usePod;

        void OnEnable() => On.RoR2.Stage.Call(self => self.OnEnableBody(), this);
        void OnEnableBody()
        {
            instance = this;
            usePod = sceneDef && sceneDef.sceneType == SceneType.Stage && Run.instance && Run.instance.stageClearCount == 0;
        }
        void OnDisable() { if (instance == this) instance = null; }

        void Start()
        {
            onStageStartGlobal?.Invoke(this);
            if (NetworkServer.active) BeginServer();
        }

        // Brings the players in (a new body for each master that has none) and raises onServerStageBegin.
        void BeginServer()
        {
            foreach (var controller in PlayerCharacterMasterController.instances.ToArray())
            {
                var master = controller ? controller.master : null;
                if (master && !master.GetBody()) master.Respawn(SpawnPoint(), Quaternion.identity);
                if (master && master.GetBody() && controller.networkUser) RigFor(controller.networkUser, master.GetBody());
            }
            onServerStageBegin?.Invoke(this);
        }

        /// <summary>
        /// Players land where a ray cast down from 500 units above the origin meets world geometry,
        /// else at the origin, and usePod never leads to a pod, whereas RoR2's Stage places players
        /// at the scene's spawn points and can bring them in by survivor pod.
        /// </summary>
        static Vector3 SpawnPoint()
        {
            Vector3 at = Vector3.zero;
            if (Physics.Raycast(at + Vector3.up * 500f, Vector3.down, out RaycastHit hit, 1000f, LayerIndex.world.mask)) at = hit.point;
            return at;
        }

        // The local viewer's camera rig, following the body.
        static void RigFor(NetworkUser user, CharacterBody body)
        {
            var rig = CameraRigController.readOnlyInstancesList.FirstOrDefault(r => r && r.viewer == user);
            if (!rig)
            {
                var go = new GameObject("Main Camera");
                rig = go.AddComponent<CameraRigController>();
                rig.viewer = user;
                rig.sceneCam = go.AddComponent<Camera>();
                if (user.localUser != null) user.localUser.cameraRigController = rig;
            }
            rig.target = body.gameObject;
        }
    }

    // A stage's zone (e.g. out of bounds), acting when a body enters or leaves its trigger.
    public class MapZone : MonoBehaviour
    {
        public enum TriggerType { TriggerExit, TriggerEnter }
        public enum ZoneType { OutOfBounds, KickOutPlayers }
        public TriggerType triggerType;
        public ZoneType zoneType;
    }

    public class SceneInfo : MonoBehaviour
    {
        public static SceneInfo instance;

        [SerializeField] Navigation.NodeGraph groundNodesAsset;
        [SerializeField] Navigation.NodeGraph airNodesAsset;
        SceneDef _sceneDef;

        public SceneDef sceneDef { get => _sceneDef ? _sceneDef : SceneCatalog.GetSceneDefFromSceneName(gameObject.scene.name); set => _sceneDef = value; }
        public Navigation.NodeGraph groundNodes => groundNodesAsset;
        public Navigation.NodeGraph airNodes => airNodesAsset;

        void OnEnable() => instance = this;
        void OnDisable() { if (instance == this) instance = null; }

        public Navigation.NodeGraph GetNodeGraph(Navigation.MapNodeGroup.GraphType type) =>
            type == Navigation.MapNodeGroup.GraphType.Air ? airNodesAsset : groundNodesAsset;
    }

    public class ClassicStageInfo : MonoBehaviour
    {
        [Serializable]
        public struct BonusInteractibleCreditObject
        {
            public GameObject objectThatGrantsPointsIfEnabled;
            public int points;
        }

        public static ClassicStageInfo instance;

        [SerializeField] DccsPool monsterDccsPool;
        [SerializeField] DccsPool interactableDccsPool;
        public DirectorCardCategorySelection interactableCategories;
        public DirectorCardCategorySelection monsterCategories;
        public WeightedSelection<DirectorCard> monsterSelection;
        public int sceneDirectorInteractibleCredits;
        public int sceneDirectorMonsterCredits;
        public BonusInteractibleCreditObject[] bonusInteractibleCreditObjects;

        void OnEnable() => instance = this;
        void OnDisable() { if (instance == this) instance = null; }

        // Picks this stage's categories from the pools with the stage rng, and weighs the monster cards.
        void Start()
        {
            var rng = Run.instance ? new Xoroshiro128Plus(Run.instance.stageRng.nextUlong) : new Xoroshiro128Plus(0);
            if (!interactableCategories && interactableDccsPool) interactableCategories = interactableDccsPool.Pick(rng);
            if (!monsterCategories && monsterDccsPool) monsterCategories = monsterDccsPool.Pick(rng);
            if (monsterCategories) monsterSelection = monsterCategories.GenerateDirectorCardWeightedSelection();
        }
    }

}
