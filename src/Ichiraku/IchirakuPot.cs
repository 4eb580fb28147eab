/*
 * Turns the tier's items into the tier's scrap through a pickup picker. On the server, the
 * picker's interaction start fills the options with every tier item the activator holds
 * permanently. Its pick event then rechecks the current participant, removes one of that item,
 * shows the taken-item orb and grants one scrap at the pot. Serves is true exactly when Begin
 * would offer at least one option. Two sibling components read the same prompt controller's inUse
 * flag: one keeps the participant invincible, the other drives the model's talk animation. A
 * static helper builds a steam ring above a pot.
 */
using System.Linq;
using BepInEx;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Networking;
using RoR2BepInExPack;
using Rewired;
using Path = System.IO.Path;

namespace DravaRio.Ichiraku
{
  // a PickupPickerController becomes a pot: an IStation that offers
  // the activator's Allavo items and turns the chosen one into scrap
  internal class IchirakuPot : MonoBehaviour, IStation
  {
    private PickupPickerController picker;

    // knows who is using the pot
    private NetworkUIPromptController prompt;

    /// <summary>
    /// Components are cached on every peer, but listeners are added only on the server, so removal
    /// and grants happen only where NetworkServer is active.
    /// </summary>
    private void Awake()
    {
      picker = GetComponent<PickupPickerController>();
      prompt = GetComponent<NetworkUIPromptController>();
      if (!NetworkServer.active) return;

      picker.onServerInteractionBegin.AddListener(Begin);
      picker.onUniquePickupSelected.AddListener(Selected);
    }

    public bool Serves(Interactor activator)
    {
      Inventory inventory = IchirakuStand.InventoryOf(activator);
      return inventory
          && AllavoTier.items.Any(item => inventory.GetItemCountPermanent(item) > 0);
    }

    // like a scrapper, but offering the Allavo items the activator holds
    private void Begin(Interactor activator)
    {
      Inventory inventory = IchirakuStand.InventoryOf(activator);
      if (!inventory) return;

      // Options are rebuilt from the inventory at each interaction, in the order of
      // AllavoTier.items; an empty array results when nothing is held.
      picker.SetOptionsServer(
        AllavoTier.items
          .Where(item => inventory.GetItemCountPermanent(item) > 0)
          .Select(item => new PickupPickerController.Option
          {
            pickup = new UniquePickup(PickupCatalog.FindPickupIndex(item.itemIndex)),
            available = true
          })
          .ToArray());
    }

    // spend the Allavo item -- it becomes scrap
    private void Selected(UniquePickup pickup)
    {
      // The item is taken from the participant the prompt records, not the Begin activator, so the
      // inventory is fetched again and every condition rechecked: a pick of an item no longer
      // held, or not of the tier, changes nothing.
      CharacterMaster master = prompt.currentParticipantMaster;
      Inventory inventory = master ? master.inventory : null;

      PickupDef picked = PickupCatalog.GetPickupDef(pickup.pickupIndex);
      ItemDef item = picked != null ? ItemCatalog.GetItemDef(picked.itemIndex) : null;

      if (!inventory || !item || !AllavoTier.items.Contains(item)
          || inventory.GetItemCountPermanent(item) <= 0)
        return;

      // One per pick regardless of stack size: a stack of 3 becomes 2 and yields one scrap.
      inventory.RemoveItemPermanent(item, 1);

      CharacterBody body = master.GetBody();
      // The orb needs a body, but the scrap below is granted even without one.
      if (body) ScrapperController.CreateItemTakenOrb(body.corePosition, gameObject, item.itemIndex);

      IchirakuStand.Grant(master, AllavoTier.scrap, transform.position);
      // Clearing the participant ends this use, so a further pick needs a new interaction.
      prompt.SetParticipantMaster(null);
    }

    // a ring of steam rising from the pot
    internal static void Steam(GameObject pot)
    {
      // Synchronous load; if the material is missing, no steam object is created at all.
      Material dust = Addressables.LoadAssetAsync<Material>(
        GameAssetPathsBetter.RoR2_Base_Common_VFX.matOpaqueDustLarge_mat).WaitForCompletion();
      if (!dust) return;

      var steam = new GameObject("Steam");
      steam.transform.SetParent(pot.transform, false);
      steam.transform.localPosition = Vector3.up * 1.15f;

      var particles = steam.AddComponent<ParticleSystem>();
      particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

      var main = particles.main;
      main.loop = true;
      main.playOnAwake = true;
      main.startLifetime = 2.4f;
      main.startSpeed = 0.7f;
      main.startSize = new ParticleSystem.MinMaxCurve(0.5f, 1.0f);
      main.startColor = new Color(1f, 1f, 1f, 0.22f);
      // About 7 per second times 2.4 seconds gives roughly 17 particles alive, under the cap of
      // 30.
      main.maxParticles = 30;

      var emission = particles.emission;
      emission.rateOverTime = 7f;

      var shape = particles.shape;
      shape.shapeType = ParticleSystemShapeType.Circle;
      shape.radius = 0.45f;
      // The -90 degree x rotation lays the emitting circle flat around the pot's rim.
      shape.rotation = new Vector3(-90f, 0f, 0f);

      var color = particles.colorOverLifetime;
      color.enabled = true;
      var fade = new Gradient();
      // Alpha rises over the first quarter of a particle's life and falls to zero by its end,
      // scaled by the start alpha, so the peak opacity is 0.22.
      fade.SetKeys(
          new[] {
                    new GradientColorKey(Color.white, 0f),
                    new GradientColorKey(Color.white, 1f)
          },
          new[] {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(1f, 0.25f),
                    new GradientAlphaKey(0f, 1f)
          });
      color.color = fade;

      // Adding a ParticleSystem brings its ParticleSystemRenderer with it, so this lookup finds
      // one.
      steam.GetComponent<ParticleSystemRenderer>().sharedMaterial = dust;
    }
  }

  // while someone uses the stand, they can't be hurt (a short buff refreshed per tick)
  internal class IchirakuShelter : MonoBehaviour
  {
    /// <summary>
    /// Seconds the buff lasts; refreshed every physics tick while in use, so it runs out at most
    /// this long after the use ends.
    /// </summary>
    private const float Linger = 0.5f;

    private NetworkUIPromptController prompt;

    private void Awake()
    {
      prompt = GetComponent<NetworkUIPromptController>();
    }

    private void FixedUpdate()
    {
      // Only the server adds buffs.
      if (!NetworkServer.active || !prompt || !prompt.inUse) return;

      CharacterMaster master = prompt.currentParticipantMaster;
      CharacterBody body = master ? master.GetBody() : null;

      // Dead bodies get no buff.
      if (body && body.healthComponent && body.healthComponent.alive)
        body.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, Linger);
    }
  }

  // the model talks while the stand is in use
  internal class IchirakuTalk : MonoBehaviour
  {
    /// <summary>
    /// Hashed once, instead of a string lookup every frame.
    /// </summary>
    private static readonly int Talk = Animator.StringToHash("talk");

    private NetworkUIPromptController prompt;
    private Animator animator;

    private void Start()
    {
      prompt = GetComponent<NetworkUIPromptController>();
      animator = GetComponentInChildren<Animator>();
    }

    private void Update()
    {
      // Runs on every peer, unlike the shelter, and sets the flag each frame, so the animation
      // follows inUse without events.
      if (animator && prompt) animator.SetBool(Talk, prompt.inUse);
    }
  }
}
