/*
 * Puts one networked interactable at the arena pillar when the server calls Spawn with the boss's
 * drop table, and gives it a PRNG seeded from the run's treasure rng. Each player's master may use
 * it once. The server rolls the table, sends the item by orb, adds the master's netId to a set and
 * sets a dirty bit, so the set and the list of shown item indices reach clients through the custom
 * serializer. Clients build spinning models from that list and hide them for a local user who has
 * already taken an item. The object is destroyed once every player master has taken one. Init must
 * run before Spawn, which does nothing without the prefab.
 */
using HG;
using R2API;
using RoR2;
using RoR2.Orbs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio.FinalValley
{
    /// <summary>
    /// One reward above the pillar, once: an item rolled from the table the boss dropped on death.
    /// Everyone's, and taken once by each: first to pick it up must not be able to take it from the rest.
    ///
    /// Its models are what the table can roll, lit from within and spinning above it for as long as the
    /// local player can still take something.
    /// </summary>
    internal class ValleyReward : NetworkBehaviour, IInteractable
    {
        /// <summary>
        /// The networked template that Init builds once. Spawn returns early while it is null.
        /// </summary>
        static GameObject prefab;

        /// <summary>
        /// Reach is the trigger radius. Height lifts the touch sphere, the models and the orb's
        /// origin. Apart spaces the models. ModelSize scales them. SpinSpeed is in degrees per
        /// second, as Rotate takes it.
        /// </summary>
        const float Reach = 3f;
        const float Height = 2f;
        const float Apart = 2f;
        const float ModelSize = 2.4f;
        const float SpinSpeed = 60f;

        /// <summary>
        /// Item indices stored as ints and written as packed uints. On a client this stays empty
        /// until the first state arrives.
        /// </summary>
        int[] shownItems = new int[0];
        /// <summary>
        /// netId values of the masters who have taken an item. The whole set is sent on every
        /// serialize.
        /// </summary>
        readonly HashSet<uint> taken = new HashSet<uint>();

        // From the boss's death. The real roll happens here, with its own PRNG seeded from the run's
        // treasure rng.
        PickupDropTable table;
        /// <summary>
        /// Set only in Spawn on the server, as is the table, so on clients both stay null.
        /// </summary>
        Xoroshiro128Plus rng;
        /// <summary>
        /// The model transforms that Update spins each frame.
        /// </summary>
        readonly List<Transform> looks = new List<Transform>();
        Transform holder;
        /// <summary>
        /// Makes Build run at most once per instance.
        /// </summary>
        bool built;

        internal static void Init()
        {
            // The placeholder gets its NetworkIdentity before cloning, and the final argument asks
            // R2API to register the clone as a network prefab.
            var placeholder = new GameObject("FinalValleyReward");
            placeholder.AddComponent<NetworkIdentity>();

            // The clone carries no rewired copies of its children the way a scene object would, so it
            // is exactly what is in here: the interaction, its names, and the place the locator stands.
            prefab = PrefabAPI.InstantiateClone(placeholder, "FinalValleyReward", true);
            // Only the clone is kept, so the scene copy is removed.
            UnityEngine.Object.Destroy(placeholder);
            prefab.AddComponent<ValleyReward>();

            var display = prefab.AddComponent<GenericDisplayNameProvider>();
            display.displayToken = "QUANENIA_FINALVALLEY_REWARD_NAME";

            // A trigger sphere where it stands, so that a walk through it picks it up and the interactor's
            // sphere cast finds it, and an entity locator so that the objective names it.
            var touch = new GameObject("Touch");
            touch.transform.SetParent(prefab.transform, false);
            touch.transform.localPosition = Vector3.up * Height;
            touch.layer = LayerIndex.pickups.intVal;
            var trigger = touch.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = Reach;
            // Both locators point at the prefab root. Unity's Instantiate remaps references inside
            // the cloned hierarchy, so each spawned copy points at its own root.
            touch.AddComponent<EntityLocator>().entity = prefab;
            prefab.AddComponent<EntityLocator>().entity = prefab;
        }

        /// <summary>On the boss's death, after each character's own treasure has been given away.</summary>
        internal static void Spawn(PickupDropTable from)
        {
            // Only the server spawns. Without a prefab or a run, no reward appears.
            if (!NetworkServer.active || !prefab || !Run.instance) return;

            // The ray starts 40 m above the pillar point and runs 120 m, so ground up to 80 m
            // below that point is found. If nothing is hit, the pillar point is used as it is.
            var position = ValleyArena.Pillar;
            if (Physics.Raycast(
                position + Vector3.up * 40f, Vector3.down, out var ground, 120f,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                position = ground.point;
            }

            var instance = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
            var reward = instance.GetComponent<ValleyReward>();
            reward.table = from;
            // Drawing nextUlong advances the run's treasure rng, so each reward gets its own seed.
            reward.rng = new Xoroshiro128Plus(Run.instance.treasureRng.nextUlong);

            // The items the table can roll, shown as models before anyone has taken anything.
            reward.shownItems = from is ExplicitPickupDropTable explicitTable && explicitTable
                ? explicitTable.pickupEntries
                    .Select(entry => entry.pickupDef as ItemDef)
                    .Where(item => item)
                    .Select(item => (int)item.itemIndex)
                    .ToArray()
                : new int[0];

            // Spawned after every field is set, so the initial serialize already carries the shown
            // items.
            NetworkServer.Spawn(instance);
            Log.Info("the rival's reward on the pillar: " + reward.shownItems.Length
                + " items shown, at " + position);
        }

        /// <summary>
        /// Writes the full state every time, whatever initialState is, in this order: item count,
        /// items, taken count, netIds. OnDeserialize must read in exactly this order.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            writer.WritePackedUInt32((uint)shownItems.Length);
            foreach (var item in shownItems) writer.WritePackedUInt32((uint)item);

            writer.WritePackedUInt32((uint)taken.Count);
            foreach (var netId in taken) writer.WritePackedUInt32(netId);

            return true;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            // Replaces the array on each update rather than merging into it.
            shownItems = new int[reader.ReadPackedUInt32()];
            for (var i = 0; i < shownItems.Length; i++) shownItems[i] = (int)reader.ReadPackedUInt32();

            // Cleared and refilled so the client's set matches the server's exactly.
            taken.Clear();
            for (var i = reader.ReadPackedUInt32(); i > 0; i--) taken.Add(reader.ReadPackedUInt32());
        }

        /// <summary>The interactor's master, if it has a body.</summary>
        static CharacterMaster MasterOf(Interactor activator)
        {
            // Uses Unity's object truth test, so a destroyed activator or a missing body gives
            // null.
            var body = activator ? activator.GetComponent<CharacterBody>() : null;
            return body ? body.master : null;
        }

        /// <summary>
        /// Keyed by the netId value, so the same master is recognised on the server and on clients.
        /// </summary>
        bool HasTaken(CharacterMaster master)
            => master && taken.Contains(master.netId.Value);

        public string GetContextString(Interactor activator)
            => Language.GetString("QUANENIA_FINALVALLEY_REWARD_CONTEXT");

        /// <summary>
        /// Only a player-controlled master that has not taken yet sees Available. Monsters and
        /// masterless bodies see Disabled.
        /// </summary>
        public Interactability GetInteractability(Interactor activator)
        {
            var master = MasterOf(activator);
            return master && master.playerCharacterMasterController && !HasTaken(master)
                ? Interactability.Available
                : Interactability.Disabled;
        }

        public void OnInteractionBegin(Interactor activator)
        {
            // Rolls and grants happen on the server only.
            if (!NetworkServer.active) return;

            var master = MasterOf(activator);
            // Checks again here, because a second interaction can arrive before the client sees
            // the updated set.
            if (!master || !master.inventory || !master.playerCharacterMasterController || HasTaken(master)) return;

            // Each taker gets a separate roll from the shared rng, so two players can get
            // different items.
            var reward = table ? table.GeneratePickup(rng) : UniquePickup.none;
            var pickup = PickupCatalog.GetPickupDef(reward.pickupIndex);
            // Pickups that are not items are turned away as well, since only an itemIndex is sent.
            // Nothing is marked taken, so the player can try again.
            if (pickup == null || pickup.itemIndex == ItemIndex.None)
            {
                Log.Error("the rival's reward: its table gave nothing");
                return;
            }

            // Everyone's, one each: taken here, replicated to the clients, and off the pillar once nobody
            // in the lobby is anyone who hasn't taken it.
            taken.Add(master.netId.Value);
            // The dirty bit makes OnSerialize send the whole state to clients.
            SetDirtyBit(1u);

            // An orb, as a chest gives its items, and the pickup notification for the item just taken.
            ItemTransferOrb.DispatchItemTransferOrb(
                transform.position + Vector3.up * Height,
                master.inventory, pickup.itemIndex, 1);
            GenericPickupController.SendPickupMessage(master, reward);
            Log.Info("the rival's reward: " + pickup.internalName + " for " + master.name);

            // A controller with no master counts as done. With three players, it stays after two
            // have taken and is destroyed when the third takes.
            if (PlayerCharacterMasterController.instances.All(
                player => !player.master || taken.Contains(player.master.netId.Value)))
            {
                NetworkServer.Destroy(gameObject);
            }
        }

        /// <summary>
        /// The models, built once there is something to show, hidden for a local user who has taken
        /// theirs, and spinning.
        /// </summary>
        void Update()
        {
            // The server builds even with nothing to show, so the light still appears. Clients
            // wait until the replicated list is non-empty.
            if (!built && (shownItems.Length > 0 || NetworkServer.active)) Build();
            if (!holder) return;

            var user = LocalUserManager.GetFirstLocalUser();
            // With no local user, as on a dedicated server, the models stay visible. A null
            // cachedMaster counts as not taken.
            var waiting = user == null || !HasTaken(user.cachedMaster);
            // Calls SetActive only when the state changes.
            if (holder.gameObject.activeSelf != waiting)
                holder.gameObject.SetActive(waiting);

            // Every model turns by the same angle about the world's up axis.
            var spin = SpinSpeed * Time.deltaTime;
            foreach (var look in looks)
            {
                if (look) look.Rotate(Vector3.up, spin, Space.World);
            }
        }

        void Build()
        {
            // Set first, so Update never starts a second build.
            built = true;

            holder = new GameObject("Looks").transform;
            holder.SetParent(transform, false);
            holder.localPosition = Vector3.up * Height;

            var glow = holder.gameObject.AddComponent<Light>();
            glow.type = LightType.Point;
            glow.color = new Color(0.75f, 0.5f, 1f);
            glow.range = 9f;
            glow.intensity = 2.5f;

            for (var i = 0; i < shownItems.Length; i++)
            {
                var item = ItemCatalog.GetItemDef((ItemIndex)shownItems[i]);
                var model = item ? item.pickupModelPrefab : null;
                if (!model) continue;

                var look = UnityEngine.Object.Instantiate(model, holder, false);
                // Centres the row on the holder. With 3 items and Apart 2, the positions are -2, 0
                // and 2.
                look.transform.localPosition = Vector3.right
                    * Apart * (i - (shownItems.Length - 1) * 0.5f);
                look.transform.localScale = Vector3.one * ModelSize;
                // The models add no collision of their own around the touch sphere.
                foreach (var collider in look.GetComponentsInChildren<Collider>(true)) collider.enabled = false;

                looks.Add(look.transform);
            }
        }

        public bool ShouldIgnoreSpherecastForInteractibility(Interactor activator) => false;
        /// <summary>
        /// Shows on the scanner, with no proximity highlight and no lesser rewards.
        /// </summary>
        public bool ShouldShowOnScanner() => true;
        public bool ShouldProximityHighlight() => false;
        public int GetInteractablePriority(Interactor activator) => 0;
        public bool ShouldSpawnLesserInteractionRewards(Interactor activator) => false;
    }
}
