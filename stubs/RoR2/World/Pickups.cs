// Stand-in for RoR2's pickups (the game): PickupIndex/PickupDef/PickupCatalog, UniquePickup, drop tables, GenericPickupController, PickupDropletController, PickupPickerController.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>
    /// Models pickups as indexes into a catalog built lazily from the item and equipment catalogs,
    /// drop tables that draw those indexes by weight, a droplet that turns into a world pickup, and
    /// a picker whose choice raises selection events.
    /// </summary>
    public struct PickupIndex : IEquatable<PickupIndex>
    {
        public readonly int value;
        public PickupIndex(int value) => this.value = value < 0 ? -1 : value;
        public static readonly PickupIndex none = new PickupIndex(-1);
        public bool isValid => value >= 0 && PickupCatalog.GetPickupDef(this) != null;
        public bool Equals(PickupIndex o) => value == o.value;
        public override bool Equals(object o) => o is PickupIndex p && Equals(p);
        public override int GetHashCode() => value;
        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
        public override string ToString() => PickupCatalog.GetPickupDef(this)?.internalName ?? "None";
    }

    public class PickupDef
    {
        public PickupIndex pickupIndex = PickupIndex.none;
        public string internalName, nameToken;
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public ItemTier itemTier = ItemTier.NoTier;
        public GameObject displayPrefab;
        public Sprite iconSprite;
    }

    // One pickup per item, then one per equipment, in catalog order.
    public static class PickupCatalog
    {
        static readonly List<PickupDef> defs = new List<PickupDef>();
        static readonly Dictionary<ItemIndex, PickupIndex> byItem = new Dictionary<ItemIndex, PickupIndex>();
        static readonly Dictionary<EquipmentIndex, PickupIndex> byEquipment = new Dictionary<EquipmentIndex, PickupIndex>();
        static int builtItems = -1;

        internal static void Rebuild()
        {
            defs.Clear(); byItem.Clear(); byEquipment.Clear();
            builtItems = -1;
        }

        /// <summary>
        /// Only items and equipment get pickup entries here; the game's catalog also holds other
        /// pickups such as lunar coins, and it is built once at startup rather than rebuilt on
        /// demand.
        /// </summary>
        static void Ensure()
        {
            if (builtItems == ItemCatalog.itemCount && defs.Count == builtItems + EquipmentCatalog.equipmentCount) return;
            defs.Clear(); byItem.Clear(); byEquipment.Clear();
            foreach (var item in ItemCatalog.allItemDefs)
            {
                var p = new PickupIndex(defs.Count);
                defs.Add(new PickupDef { pickupIndex = p, internalName = "ItemIndex." + item.name, nameToken = item.nameToken, itemIndex = item.itemIndex,
                    itemTier = item.tier, displayPrefab = item.pickupModelPrefab, iconSprite = item.pickupIconSprite });
                byItem[item.itemIndex] = p;
            }
            foreach (var eq in EquipmentCatalog.allEquipmentDefs)
            {
                var p = new PickupIndex(defs.Count);
                defs.Add(new PickupDef { pickupIndex = p, internalName = "EquipmentIndex." + eq.name, nameToken = eq.nameToken, equipmentIndex = eq.equipmentIndex,
                    displayPrefab = eq.pickupModelPrefab, iconSprite = eq.pickupIconSprite });
                byEquipment[eq.equipmentIndex] = p;
            }
            builtItems = ItemCatalog.itemCount;
        }

        public static PickupDef GetPickupDef(PickupIndex index) { Ensure(); return index.value >= 0 && index.value < defs.Count ? defs[index.value] : null; }
        public static PickupIndex FindPickupIndex(ItemIndex item) { Ensure(); return byItem.TryGetValue(item, out var p) ? p : PickupIndex.none; }
        public static PickupIndex FindPickupIndex(EquipmentIndex eq) { Ensure(); return byEquipment.TryGetValue(eq, out var p) ? p : PickupIndex.none; }
    }

    // A pickup with its own state (here only the index and a decay value).
    public struct UniquePickup : IEquatable<UniquePickup>
    {
        public PickupIndex pickupIndex;
        public float decayValue;
        public UniquePickup(PickupIndex pickupIndex) { this.pickupIndex = pickupIndex; decayValue = 0f; }
        public static readonly UniquePickup none = new UniquePickup(PickupIndex.none);
        public bool Equals(UniquePickup o) => pickupIndex == o.pickupIndex && decayValue == o.decayValue;
        public override bool Equals(object o) => o is UniquePickup u && Equals(u);
        public override int GetHashCode() => pickupIndex.GetHashCode();
    }

    public abstract class PickupDropTable : ScriptableObject
    {
        public abstract void RegenerateDropTable(Run run);
        protected abstract UniquePickup GeneratePickupPreReplacement(Xoroshiro128Plus rng);
        public UniquePickup GeneratePickup(Xoroshiro128Plus rng) => rng == null ? UniquePickup.none : GeneratePickupPreReplacement(rng);
    }

    // Draws an available item of the run by tier weights.
    public class BasicPickupDropTable : PickupDropTable
    {
        public float tier1Weight = 0.8f, tier2Weight = 0.2f, tier3Weight = 0.01f, bossWeight, lunarItemWeight, voidTier1Weight, voidTier2Weight, voidTier3Weight, voidBossWeight;
        public ItemTag[] requiredItemTags = new ItemTag[0], bannedItemTags = new ItemTag[0];
        readonly WeightedSelection<PickupIndex> selector = new WeightedSelection<PickupIndex>();
        Run builtFor;

        float WeightOf(ItemTier tier)
        {
            switch (tier)
            {
                case ItemTier.Tier1: return tier1Weight;
                case ItemTier.Tier2: return tier2Weight;
                case ItemTier.Tier3: return tier3Weight;
                case ItemTier.Boss: return bossWeight;
                case ItemTier.Lunar: return lunarItemWeight;
                case ItemTier.VoidTier1: return voidTier1Weight;
                case ItemTier.VoidTier2: return voidTier2Weight;
                case ItemTier.VoidTier3: return voidTier3Weight;
                case ItemTier.VoidBoss: return voidBossWeight;
                default: return 0f;
            }
        }

        public override void RegenerateDropTable(Run run)
        {
            builtFor = run;
            selector.Clear();
            if (!run) return;
            // Each tier's weight is shared evenly by its items.
            var items = run.availableItems.Select(ItemCatalog.GetItemDef).Where(d => d && !d.hidden
                && requiredItemTags.All(d.ContainsTag) && !bannedItemTags.Any(d.ContainsTag)).ToList();
            foreach (var tier in items.GroupBy(d => d.tier))
            {
                float weight = WeightOf(tier.Key);
                if (weight <= 0f) continue;
                int n = tier.Count();
                foreach (var d in tier) selector.AddChoice(PickupCatalog.FindPickupIndex(d.itemIndex), weight / n);
            }
        }

        protected override UniquePickup GeneratePickupPreReplacement(Xoroshiro128Plus rng)
        {
            if (builtFor != Run.instance || selector.Count == 0) RegenerateDropTable(Run.instance);
            return selector.Count == 0 ? UniquePickup.none : new UniquePickup(selector.Evaluate(rng.nextNormalizedFloat));
        }
    }

    // Draws from a fixed list of items or equipment by weight.
    public class ExplicitPickupDropTable : PickupDropTable
    {
        [Serializable]
        public struct PickupDefEntry
        {
            public UnityEngine.Object pickupDef;
            public float pickupWeight;
        }

        public PickupDefEntry[] pickupEntries = new PickupDefEntry[0];
        readonly WeightedSelection<PickupIndex> selector = new WeightedSelection<PickupIndex>();

        public override void RegenerateDropTable(Run run)
        {
            selector.Clear();
            foreach (var e in pickupEntries ?? new PickupDefEntry[0])
            {
                var p = e.pickupDef is ItemDef item && item ? PickupCatalog.FindPickupIndex(item.itemIndex)
                      : e.pickupDef is EquipmentDef eq && eq ? PickupCatalog.FindPickupIndex(eq.equipmentIndex) : PickupIndex.none;
                if (p != PickupIndex.none && e.pickupWeight > 0f) selector.AddChoice(p, e.pickupWeight);
            }
        }

        protected override UniquePickup GeneratePickupPreReplacement(Xoroshiro128Plus rng)
        {
            RegenerateDropTable(Run.instance);
            return selector.Count == 0 ? UniquePickup.none : new UniquePickup(selector.Evaluate(rng.nextNormalizedFloat));
        }
    }

    // A pickup lying in the world; a body that takes it gets the item.
    public class GenericPickupController : MonoBehaviour
    {
        public PickupIndex pickupIndex = PickupIndex.none;
        public bool consumed { get; private set; }

        public static GenericPickupController CreatePickup(UniquePickup pickup, Vector3 position)
        {
            // Builds a bare object with no model, collider or grant code, so nothing here gives
            // the item to a body that touches it; the game spawns a pickup prefab whose controller
            // grants the item on contact.
            var go = new GameObject("GenericPickup", typeof(NetworkIdentity));
            go.transform.position = position;
            var c = go.AddComponent<GenericPickupController>();
            c.pickupIndex = pickup.pickupIndex;
            if (NetworkServer.active) NetworkServer.Spawn(go);
            return c;
        }

        // Tells everyone who picked up what (a chat line).
        public static void SendPickupMessage(CharacterMaster master, UniquePickup pickup)
        {
            var def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
            if (!master || def == null) return;
            var body = master.GetBody();
            var user = master.playerCharacterMasterController ? master.playerCharacterMasterController.networkUser : null;
            Chat.AddMessage(new Chat.SubjectFormatChatMessage
            {
                subjectAsCharacterBody = body, subjectAsNetworkUser = user,
                baseToken = "PLAYER_PICKUP", paramTokens = new[] { def.nameToken },
            });
        }
    }

    // A pickup flying to the ground; it becomes a GenericPickupController where it lands (after its flight time).
    public class PickupDropletController : MonoBehaviour
    {
        public UniquePickup pickup = UniquePickup.none;
        public Vector3 velocity;
        public float flightTime = 1f;
        float age;

        public static void CreatePickupDroplet(UniquePickup pickup, Vector3 position, Vector3 velocity)
        {
            var go = new GameObject("PickupDroplet");
            go.transform.position = position;
            var d = go.AddComponent<PickupDropletController>();
            d.pickup = pickup;
            d.velocity = velocity;
        }

        void FixedUpdate()
        {
            // The landing point comes from a straight line along velocity once flightTime has
            // passed; in the game the droplet is a physics body that leaves its pickup where it
            // collides.
            age += Time.fixedDeltaTime;
            if (age < flightTime) return;
            var at = transform.position + velocity * flightTime;
            if (Physics.Raycast(at + Vector3.up * 5f, Vector3.down, out RaycastHit hit, 200f, LayerIndex.world.mask)) at = hit.point;
            if (NetworkServer.active) GenericPickupController.CreatePickup(pickup, at);
            Destroy(gameObject);
        }
    }

    // An interactable that opens a panel of pickups for the one using it; choosing one raises the selection events.
    public class PickupPickerController : NetworkBehaviour, IInteractable
    {
        [Serializable]
        public struct Option
        {
            public UniquePickup pickup;
            public bool available;
        }

        [Serializable] public class PickupIndexUnityEvent : UnityEvent<int> { }
        [Serializable] public class UniquePickupUnityEvent : UnityEvent<UniquePickup> { }

        public GameObject panelPrefab;
        public float cutoffDistance;
        public string contextString = "";
        public bool available = true;
        public GenericInteraction.InteractorUnityEvent onServerInteractionBegin = new GenericInteraction.InteractorUnityEvent();
        public PickupIndexUnityEvent onPickupSelected = new PickupIndexUnityEvent();
        public UniquePickupUnityEvent onUniquePickupSelected = new UniquePickupUnityEvent();
        public Option[] options { get; private set; } = new Option[0];

        NetworkUIPromptController prompt;
        NetworkUIPromptController Prompt => prompt ? prompt : prompt = GetComponent<NetworkUIPromptController>();

        public void SetOptionsServer(Option[] newOptions) => options = newOptions ?? new Option[0];

        // The participant's choice (index into options): an available option raises both selection events.
        public void SubmitChoice(int choiceIndex)
        {
            // The choice raises both events right here on the calling side; in the game a client's
            // choice is sent to the server, which handles it there.
            if (choiceIndex < 0 || choiceIndex >= options.Length || !options[choiceIndex].available) return;
            var chosen = options[choiceIndex].pickup;
            onPickupSelected?.Invoke(chosen.pickupIndex.value);
            onUniquePickupSelected?.Invoke(chosen);
        }

        public string GetContextString(Interactor activator) => Language.GetString(contextString);

        public Interactability GetInteractability(Interactor activator) =>
            On.RoR2.PickupPickerController.CallGetInteractability((self, a) => self.GetInteractabilityBody(a), this, activator);

        Interactability GetInteractabilityBody(Interactor activator)
        {
            if (!enabled || !available) return Interactability.Disabled;
            if (Prompt && Prompt.inUse) return Interactability.ConditionsNotMet;
            return Interactability.Available;
        }

        public void OnInteractionBegin(Interactor activator) =>
            On.RoR2.PickupPickerController.CallOnInteractionBegin((self, a) => self.OnInteractionBeginBody(a), this, activator);

        void OnInteractionBeginBody(Interactor activator)
        {
            onServerInteractionBegin?.Invoke(activator);
            if (Prompt) Prompt.SetParticipantMasterFromInteractor(activator);
        }

        // A participant who walks beyond cutoffDistance lets go of the panel.
        void FixedUpdate()
        {
            if (!Prompt || !Prompt.inUse || cutoffDistance <= 0f) return;
            var body = Prompt.currentParticipantMaster ? Prompt.currentParticipantMaster.GetBody() : null;
            if (!body || (body.transform.position - transform.position).sqrMagnitude > cutoffDistance * cutoffDistance) Prompt.SetParticipantMaster(null);
        }

        public bool ShouldIgnoreSpherecastForInteractibility(Interactor activator) => false;
        public bool ShouldShowOnScanner() => true;
        public bool ShouldProximityHighlight() => true;
        public int GetInteractablePriority(Interactor activator) => 0;
        public bool ShouldSpawnLesserInteractionRewards(Interactor activator) => false;
    }
}
