// Stand-in for RoR2's interactables (the game): Interactor/IInteractable, purchase, prompts, inspect pages, portals, scene exits and the teleporter.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RoR2
{
    public enum Interactability { Disabled, ConditionsNotMet, Available }

    public interface IInteractable
    {
        string GetContextString(Interactor activator);
        Interactability GetInteractability(Interactor activator);
        void OnInteractionBegin(Interactor activator);
        bool ShouldIgnoreSpherecastForInteractibility(Interactor activator);
        bool ShouldShowOnScanner();
        bool ShouldProximityHighlight();
        int GetInteractablePriority(Interactor activator);
        bool ShouldSpawnLesserInteractionRewards(Interactor activator);
    }

    public interface IDisplayNameProvider { }

    // Points a collider's object at the entity it belongs to.
    public class EntityLocator : MonoBehaviour
    {
        public GameObject entity;
    }

    // What a body uses to interact (the host/test calls AttemptInteraction with the object to use).
    public class Interactor : MonoBehaviour
    {
        // The interactable on an object, on its entity (EntityLocator), or on a parent.
        public static IInteractable FindInteractable(GameObject target, out GameObject entity)
        {
            entity = target;
            if (!target) return null;
            var locator = target.GetComponent<EntityLocator>();
            if (locator && locator.entity) entity = locator.entity;
            var found = entity.GetComponents<MonoBehaviour>().OfType<IInteractable>().FirstOrDefault(i => ((MonoBehaviour)i).enabled)
                ?? entity.GetComponentsInParent<MonoBehaviour>().OfType<IInteractable>().FirstOrDefault();
            if (found != null) entity = ((MonoBehaviour)found).gameObject;
            return found;
        }

        // Uses the object if it is interactable and Available for this interactor; true when it was used.
        public bool AttemptInteraction(GameObject target)
        {
            var interactable = FindInteractable(target, out var entity);
            if (interactable == null || interactable.GetInteractability(this) != Interactability.Available) return false;
            interactable.OnInteractionBegin(this);
            return true;
        }
    }

    public class GenericDisplayNameProvider : MonoBehaviour, IDisplayNameProvider
    {
        public string displayToken;
    }

    // What an interactable's inspect page shows: its title (in its colour), description, flavour text and picture.
    public struct InspectInfo
    {
        public string TitleToken, DescriptionToken, FlavorToken;
        public Color TitleColor;
        public Sprite Visual;
    }

    public class InspectDef : ScriptableObject
    {
        public InspectInfo Info;
    }

    // The inspect page an interactable gives.
    public class GenericInspectInfoProvider : MonoBehaviour
    {
        public InspectDef InspectInfo;
    }

    // A plain interactable: using it raises onActivation.
    public class GenericInteraction : NetworkBehaviour, IInteractable
    {
        [Serializable] public class InteractorUnityEvent : UnityEvent<Interactor> { }

        public Interactability interactability = Interactability.Available;
        public string contextToken;
        public bool shouldIgnoreSpherecastForInteractibility, shouldShowOnScanner = true;
        public InteractorUnityEvent onActivation = new InteractorUnityEvent();

        public string GetContextString(Interactor activator) => Language.GetString(contextToken);
        public Interactability GetInteractability(Interactor activator) => enabled ? interactability : Interactability.Disabled;
        public void OnInteractionBegin(Interactor activator) => onActivation?.Invoke(activator);
        public bool ShouldIgnoreSpherecastForInteractibility(Interactor activator) => shouldIgnoreSpherecastForInteractibility;
        public bool ShouldShowOnScanner() => shouldShowOnScanner;
        public bool ShouldProximityHighlight() => true;
        public int GetInteractablePriority(Interactor activator) => 0;
        public bool ShouldSpawnLesserInteractionRewards(Interactor activator) => false;
    }

    // Something bought: the interactor pays its cost (money, health here) and onPurchase is raised.
    public class PurchaseInteraction : NetworkBehaviour, IInteractable
    {
        [Serializable] public class PurchaseEvent : UnityEvent<Interactor> { }

        public string displayNameToken, contextToken;
        public CostTypeIndex costType = CostTypeIndex.Money;
        public int cost;
        public bool available = true;
        public bool automaticallyScaleCostWithDifficulty, setUnavailableOnTeleporterActivated;
        public PurchaseEvent onPurchase = new PurchaseEvent();

        public int Networkcost { get => cost; set { cost = value; SetDirtyBit(1u); } }
        public bool Networkavailable { get => available; set { available = value; SetDirtyBit(2u); } }

        // The server scales a money price to the run's difficulty when it wakes.
        void Awake()
        {
            if (NetworkServer.active && automaticallyScaleCostWithDifficulty && costType == CostTypeIndex.Money && Run.instance)
                Networkcost = Run.instance.GetDifficultyScaledCost(cost);
        }

        public void SetAvailable(bool newAvailable) => Networkavailable = newAvailable;

        static CharacterBody BodyOf(Interactor activator) => activator ? activator.GetComponent<CharacterBody>() : null;

        public bool CanBeAffordedByInteractor(Interactor activator)
        {
            var body = BodyOf(activator);
            switch (costType)
            {
                case CostTypeIndex.None: return true;
                case CostTypeIndex.Money: return body && body.master && body.master.money >= cost;
                case CostTypeIndex.PercentHealth: return body && body.healthComponent && body.healthComponent.alive;
                // Any other cost type, such as items or lunar coins, is never affordable in this
                // stub, unlike the game, which checks and pays every cost type through its cost
                // type catalog.
                default: return false;
            }
        }

        public string GetContextString(Interactor activator) => Language.GetString(contextToken);

        public Interactability GetInteractability(Interactor activator)
        {
            if (!enabled || !available) return Interactability.Disabled;
            return CanBeAffordedByInteractor(activator) ? Interactability.Available : Interactability.ConditionsNotMet;
        }

        public void OnInteractionBegin(Interactor activator)
        {
            if (!CanBeAffordedByInteractor(activator)) return;
            var body = BodyOf(activator);
            if (costType == CostTypeIndex.Money && body && body.master) body.master.money -= (uint)cost;
            else if (costType == CostTypeIndex.PercentHealth && body && body.healthComponent)
                body.healthComponent.health = Mathf.Max(1f, body.healthComponent.health - body.healthComponent.fullHealth * cost / 100f);
            onPurchase?.Invoke(activator);
        }

        public bool ShouldIgnoreSpherecastForInteractibility(Interactor activator) => false;
        public bool ShouldShowOnScanner() => available;
        public bool ShouldProximityHighlight() => true;
        public int GetInteractablePriority(Interactor activator) => 0;
        public bool ShouldSpawnLesserInteractionRewards(Interactor activator) => false;
    }

    // Who is using a panel (one master at a time).
    public class NetworkUIPromptController : NetworkBehaviour
    {
        public CharacterMaster currentParticipantMaster { get; private set; }
        public bool inUse => currentParticipantMaster;
        public event Action<NetworkUIPromptController> onDisplayBegin, onDisplayEnd;

        public void SetParticipantMaster(CharacterMaster master)
        {
            var was = currentParticipantMaster;
            if (was == master) return;
            currentParticipantMaster = master;
            if (was) onDisplayEnd?.Invoke(this);
            if (master) onDisplayBegin?.Invoke(this);
            SetDirtyBit(1u);
        }

        public void SetParticipantMasterFromInteractor(Interactor interactor)
        {
            var body = interactor ? interactor.GetComponent<CharacterBody>() : null;
            SetParticipantMaster(body ? body.master : null);
        }
    }

    // A row of terminals sharing one price.
    public class MultiShopController : NetworkBehaviour
    {
        public int baseCost;
        int cost;
        public int Networkcost { get => cost; set { cost = value; SetDirtyBit(1u); } }

        /// <summary>
        /// Only the shared price is set in this stub, whereas the game's controller also creates
        /// its row of terminals and gives them their costs and contents.
        /// </summary>
        void Awake() { if (NetworkServer.active) Networkcost = Run.instance ? Run.instance.GetDifficultyScaledCost(baseCost) : baseCost; }
    }

    // A barrel: opening it gives gold and experience to the opener (once).
    public class BarrelInteraction : NetworkBehaviour, IInteractable
    {
        public int goldReward;
        public string contextToken;
        public bool opened { get; private set; }

        public string GetContextString(Interactor activator) => Language.GetString(contextToken);
        public Interactability GetInteractability(Interactor activator) => opened ? Interactability.Disabled : Interactability.Available;
        public void OnInteractionBegin(Interactor activator)
        {
            if (opened) return;
            opened = true;
            var body = activator ? activator.GetComponent<CharacterBody>() : null;
            // Only gold is given in this stub, whereas the game's barrel also grants its
            // experience reward to the opener.
            if (body && body.master) body.master.money += (uint)Mathf.Max(0, goldReward);
        }
        public bool ShouldIgnoreSpherecastForInteractibility(Interactor activator) => false;
        public bool ShouldShowOnScanner() => !opened;
        public bool ShouldProximityHighlight() => !opened;
        public int GetInteractablePriority(Interactor activator) => 0;
        public bool ShouldSpawnLesserInteractionRewards(Interactor activator) => false;
    }

    public static class ScrapperController
    {
        // The orb that shows an item flying from a body into a machine (visual only: nothing to draw here).
        public static void CreateItemTakenOrb(Vector3 effectOrigin, GameObject targetObject, ItemIndex itemIndex) { }
    }

    // The game's parts of a shrine/statue that src strips from its clones.
    public class PortalStatueBehavior : MonoBehaviour { }
    public class UnlockableGranter : MonoBehaviour
    {
    }

    // Leaving the stage: to its destination, or the run's next stage.
    public class SceneExitController : MonoBehaviour
    {
        public SceneDef destinationScene;
        public bool useRunNextStageScene;
        public bool isAlternatePath;
        public bool exiting { get; private set; }

        void Awake()
        {
            var interaction = GetComponent<GenericInteraction>();
            if (interaction) interaction.onActivation.AddListener(_ => Begin());
        }

        public void Begin()
        {
            if (exiting || !NetworkServer.active || !Run.instance) return;
            exiting = true;
            // Advances the stage at once in this stub, whereas the game's controller first runs
            // its exit states before the run moves on.
            Run.instance.AdvanceStage(useRunNextStageScene ? Run.instance.nextStageScene : destinationScene);
        }
    }

    // A portal that may open near the teleporter once it has charged (chance, stages, or WillSpawn).
    public class PortalSpawner : MonoBehaviour
    {
        static readonly List<PortalSpawner> instances = new List<PortalSpawner>();
        public static IReadOnlyList<PortalSpawner> instancesList => instances;

        [SerializeField] InteractableSpawnCard portalSpawnCard;
        [SerializeField] float spawnChance = 1f;
        [SerializeField] float minSpawnDistance = 10f, maxSpawnDistance = 40f;
        [SerializeField] string spawnPreviewMessageToken, spawnMessageToken, previewChildName;
        [SerializeField] bool registerSelfToPortalRemotelyOnActivation;
        [SerializeField] string[] validStages = new string[0], invalidStages = new string[0];
        [SerializeField] int[] validStageTiers = new int[0];
        [SerializeField] int minStagesCleared;

        bool willSpawn;
        public bool WillSpawn { get => willSpawn; set => willSpawn = value; }
        public GameObject spawnedPortal { get; private set; }

        void OnEnable() => instances.Add(this);
        void OnDisable() => instances.Remove(this);

        void Start()
        {
            if (!NetworkServer.active || !Run.instance || willSpawn) return;
            var scene = SceneCatalog.mostRecentSceneDef;
            string name = scene ? scene.cachedName : null;
            if (validStages.Length > 0 && Array.IndexOf(validStages, name) < 0) return;
            if (Array.IndexOf(invalidStages, name) >= 0) return;
            if (validStageTiers.Length > 0 && (!scene || Array.IndexOf(validStageTiers, scene.stageOrder) < 0)) return;
            if (Run.instance.stageClearCount < minStagesCleared) return;
            willSpawn = new Xoroshiro128Plus(Run.instance.stageRng.nextUlong).nextNormalizedFloat < spawnChance;
        }

        // Opens the portal around `around` (between the min and max distance) through the director.
        public bool AttemptSpawnPortalServer(Vector3 around)
        {
            if (!willSpawn || spawnedPortal || !portalSpawnCard || !DirectorCore.instance || !Run.instance) return false;
            var rng = new Xoroshiro128Plus(Run.instance.stageRng.nextUlong);
            spawnedPortal = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(portalSpawnCard,
                new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Approximate, position = around,
                    minDistance = minSpawnDistance, maxDistance = maxSpawnDistance }, rng));
            if (spawnedPortal && !string.IsNullOrEmpty(spawnMessageToken))
                Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = spawnMessageToken });
            return spawnedPortal;
        }
    }

    // The stage's teleporter: using it starts the charge (the boss event); charged, its portals open; used again, the run moves on.
    public class TeleporterInteraction : NetworkBehaviour, IInteractable
    {
        public enum ActivationState { Idle, IdleToCharging, Charging, Charged, Finished }

        public static TeleporterInteraction instance { get; private set; }

        public float chargeDuration = 90f;
        public string beginContextString = "TELEPORTER_BEGIN_CONTEXT", exitContextString = "TELEPORTER_END_CONTEXT";
        public ActivationState activationState { get; private set; }
        public float chargeFraction { get; private set; }
        public bool isIdle => activationState == ActivationState.Idle;
        public BossGroup bossGroup => GetComponent<BossGroup>();

        void OnEnable() => instance = this;
        void OnDisable() { if (instance == this) instance = null; }

        public string GetContextString(Interactor activator) => Language.GetString(isIdle ? beginContextString : exitContextString);
        public Interactability GetInteractability(Interactor activator) =>
            isIdle || activationState == ActivationState.Charged ? Interactability.Available : Interactability.Disabled;

        public void OnInteractionBegin(Interactor activator)
        {
            if (isIdle)
            {
                // The stub goes straight to Charging and spawns no boss, whereas the game passes
                // through IdleToCharging and starts its boss wave.
                activationState = ActivationState.Charging;
                foreach (var p in FindObjectsOfType<PurchaseInteraction>()) if (p.setUnavailableOnTeleporterActivated) p.SetAvailable(false);
            }
            else if (activationState == ActivationState.Charged && Run.instance && NetworkServer.active)
            {
                activationState = ActivationState.Finished;
                // Moves the run on at once in this stub, whereas the game's teleporter plays its
                // exit sequence first.
                Run.instance.AdvanceStage(Run.instance.nextStageScene);
            }
        }

        // Charges while the boss (if any) is still up or time remains; full, it opens the registered portals.
        void FixedUpdate()
        {
            if (activationState != ActivationState.Charging) return;
            // Charge grows with time alone in this stub, whereas in the game a holdout zone
            // charges only while players stand inside its radius.
            chargeFraction = Mathf.Min(1f, chargeFraction + Time.fixedDeltaTime / Mathf.Max(0.01f, chargeDuration));
            var boss = bossGroup;
            bool bossAlive = boss && boss.combatSquad && boss.combatSquad.memberCount > 0;
            if (chargeFraction < 1f || bossAlive) return;
            activationState = ActivationState.Charged;
            if (NetworkServer.active) foreach (var spawner in PortalSpawner.instancesList.ToArray()) spawner.AttemptSpawnPortalServer(transform.position);
        }

        public bool ShouldIgnoreSpherecastForInteractibility(Interactor activator) => false;
        public bool ShouldShowOnScanner() => true;
        public bool ShouldProximityHighlight() => true;
        public int GetInteractablePriority(Interactor activator) => 1;
        public bool ShouldSpawnLesserInteractionRewards(Interactor activator) => false;
    }
}
