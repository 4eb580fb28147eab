/*
 * Settles trades at the cart on the server. When a customer opens the panel, Begin shows their
 * menu, which IchirakuStand.Offer draws once per master and this component keeps. When a pick
 * arrives, Selected takes one payment, marks the master served and grants the item. Serves and
 * Opens answer the hooks in IchirakuStand that grey out the cart and turn served customers away.
 * Both per-master collections live on this component, so they last as long as this cart.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace DravaRio.Ichiraku;

/// <summary>
/// Teuchi's counter on the cart: the machine that takes one Allavo item (or
/// Allavo scrap) and hands another one back. Each customer gets their own
/// drawn menu, kept for the stage, and is served once per cart. The trade is
/// settled on the server only, for the customer currently using the panel.
/// </summary>
internal class IchirakuTrade : MonoBehaviour, IStation
{
    private PickupPickerController picker;
    private NetworkUIPromptController prompt;
    /// <summary>
    /// Server only. It is seeded from the stage generator when the cart wakes, and both menu draws
    /// and payment draws use it.
    /// </summary>
    private Xoroshiro128Plus rng;

    /// <summary>Their menu, per machine and per stage: it is not redrawn between goes.</summary>
    private readonly Dictionary<CharacterMaster, List<ItemDef>> drawn = new();
    /// <summary>
    /// Masters who have traded here. It is never cleared, so each master is served once at this
    /// cart.
    /// </summary>
    private readonly HashSet<CharacterMaster> served = new();

    private void Awake()
    {
        picker = GetComponent<PickupPickerController>();
        prompt = GetComponent<NetworkUIPromptController>();

        // Clients keep only the picker and prompt references.
        if (!NetworkServer.active) return;

        rng = new Xoroshiro128Plus(Run.instance.stageRng.nextUlong);
        picker.onServerInteractionBegin.AddListener(Begin);
        picker.onUniquePickupSelected.AddListener(Selected);
    }

    /// <summary>
    /// Serves anyone who can take at least one Allavo item, that is, who has
    /// room in that stack and something to pay for it with.
    /// </summary>
    public bool Serves(Interactor activator)
    {
        Inventory inventory = IchirakuStand.InventoryOf(activator);
        return inventory && AllavoTier.items.Any(item => IchirakuStand.CanTake(inventory, item));
    }

    /// <summary>The panel opens only for a customer not yet served at this cart.</summary>
    public bool Opens(Interactor activator)
    {
        CharacterBody body = activator ? activator.GetComponent<CharacterBody>() : null;
        return body && body.master && !served.Contains(body.master);
    }

    private void Begin(Interactor activator)
    {
        CharacterBody body = activator ? activator.GetComponent<CharacterBody>() : null;
        CharacterMaster master = body ? body.master : null;
        if (!master || !master.inventory) return;

        // The first visit draws and stores the menu, and later visits reuse it, so closing and
        // reopening the panel does not reroll it.
        if (!drawn.TryGetValue(master, out List<ItemDef> row))
        {
            drawn[master] = row = IchirakuStand.Offer(master.inventory, rng);
        }

        // Availability is checked again on every opening, so an item whose stack has reached
        // three, or that can no longer be paid for, is listed but unavailable.
        picker.SetOptionsServer(row.Select(item => new PickupPickerController.Option
        {
            pickup = new UniquePickup(PickupCatalog.FindPickupIndex(item.itemIndex)),
            available = IchirakuStand.CanTake(master.inventory, item),
        }).ToArray());
    }

    private void Selected(UniquePickup pickup)
    {
        // The customer is whoever the prompt reports as using the panel.
        CharacterMaster master = prompt.currentParticipantMaster;
        Inventory inventory = master ? master.inventory : null;
        PickupDef def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
        ItemDef chosen = def == null ? null : ItemCatalog.GetItemDef(def.itemIndex);
        // Every rule is checked again, as the inventory may have changed since the menu was shown,
        // and a master already served is refused.
        if (!inventory || !chosen || served.Contains(master) || !IchirakuStand.CanTake(inventory, chosen)) return;

        ItemDef paid = IchirakuStand.Payment(inventory, chosen, rng);
        if (!paid) return; // Nothing left to pay with.

        // The payment is removed before the grant, and the orb shows it travelling from the
        // customer to the cart.
        inventory.RemoveItemPermanent(paid, 1);
        CharacterBody body = master.GetBody();
        if (body) ScrapperController.CreateItemTakenOrb(body.corePosition, gameObject, paid.itemIndex);

        // The master is marked served before the item is granted. Clearing the participant then
        // releases the panel.
        served.Add(master);
        IchirakuStand.Grant(master, chosen, transform.position);
        prompt.SetParticipantMaster(null);
    }
}
