/*
 * Registers the ramen cart and broth pot as networked pickup-picker stations, decides when the
 * cart appears after a visit to the final valley, and holds the trade rules the stations share.
 * Init builds both prefabs and the spawn card, then hooks run start, stage begin and scene
 * population. OnStage picks the loop and the stage order for the cart. Place spawns the cart, with
 * the pot beside it, once that stage or a later one in the same loop is reached and some player
 * carries a Allavo item or scrap. Offer, CanTake, Payment and Grant are the rules the cart's trade
 * component calls when it settles a trade.
 */
using R2API;
using RoR2;
using RoR2.Networking;
using RoR2.Orbs;
using RoR2.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace DravaRio.Ichiraku;

/// <summary>
/// Teuchi's ramen cart. After the final valley, the cart is placed at random on
/// a later teleporter stage of the same loop, as long as some player carries a
/// Allavo item or Allavo scrap. The broth pot is its own station, spawned beside
/// the cart. When the cart arrives, everyone is told in chat.
/// </summary>
internal static class IchirakuStand
{
    /// <summary>
    /// Prefix for every language token used here; Texts registers each suffix in both languages,
    /// and the panels, stations and chat lines build the same concatenated strings.
    /// </summary>
    internal const string Token = "QUANENIA_ALLAVO_ICHIRAKU_";

    /// <summary>
    /// Upper bound on one customer's menu; fewer items are offered when fewer are eligible.
    /// </summary>
    private const int Offered = 4;
    /// <summary>
    /// Draw weight of an item the customer already owns, against 1 for an item they lack; see
    /// Offer.
    /// </summary>
    private const float HeldWeight = 3f;

    private static InteractableSpawnCard cartCard;
    private static GameObject potPrefab;

    // The loop and stage order at which Teuchi arrives, and the last stage order seen.
    private static int pendingLoop = -1;
    /// <summary>
    /// Lowest stage order at which the cart may appear. If that stage is missed, Place still spawns
    /// the cart on any later stage of the pending loop.
    /// </summary>
    private static int pendingOrder = 0;
    /// <summary>
    /// Set by Place on every teleporter scene, so it holds the order of the latest one populated.
    /// It starts at 1 and is reset to 1 when a run starts.
    /// </summary>
    private static int lastOrder = 1;
    /// <summary>
    /// Measured in the cart's local space; Spawn turns it into a world point and drops it onto the
    /// ground.
    /// </summary>
    private static readonly Vector3 PotOffset = new(-4.3f, 0f, 0.6f);   // Cart left SIDE (by model mesh).
    private static readonly Vector3 TeuchiAt = new(-0.4f, 0f, -1.8f);   // On the cart, rear.
    /// <summary>
    /// Yaw in degrees about the cart's up axis; 0 leaves the figure facing along the cart's
    /// forward.
    /// </summary>
    private const float TeuchiFacing = 0f;

    /// <summary>
    /// Builds the prefabs and the spawn card that Place relies on, then subscribes the handlers.
    /// Calling it twice would subscribe every handler twice.
    /// </summary>
    internal static void Init()
    {
        // Dressed on our OWN copies: Addressables hands back shared instances.
        GameObject teuchiPanel = Addressables.LoadAssetAsync<GameObject>(
            RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_OptionPickup.OptionPickerPanel_prefab).WaitForCompletion();
        // The pot's panel comes from the scrapper picker and the cart's from the option picker.
        // Dressed returns null for a missing source, and the pot then falls back to the cart's
        // panel.
        GameObject potPanel = Addressables.LoadAssetAsync<GameObject>(
            RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Scrapper.ScrapperPickerPanel_prefab).WaitForCompletion();

        teuchiPanel = Dressed(teuchiPanel, "IchirakuTeuchiPanel", Token + "TEUCHI_PANEL");
        potPanel = Dressed(potPanel, "IchirakuPotPanel", Token + "POT_PANEL");

        // With no bundle, every model is null, so Station builds placeholder cubes at the given
        // sizes and the figure and the steam are skipped.
        AssetBundle models = FinalValley.ValleyContent.Props;
        GameObject cart = Station("IchirakuCart",
            models ? models.LoadAsset<GameObject>("IchirakuCartModel") : null,
            teuchiPanel, Token + "TEUCHI_NAME", Token + "TEUCHI_CONTEXT", new Vector3(5.8f, 2.8f, 3f));
        // Added to the prefab, so every spawned cart carries its own trade state.
        cart.AddComponent<IchirakuTrade>();
        cart.AddComponent<IchirakuShelter>();
        if (models) Teuchi(cart, models.LoadAsset<GameObject>("IchirakuTeuchiModel"));

        potPrefab = Station("IchirakuPot",
            models ? models.LoadAsset<GameObject>("IchirakuPotModel") : null,
            potPanel ? potPanel : teuchiPanel, Token + "POT_NAME", Token + "POT_CONTEXT", new Vector3(1.8f, 1.5f, 1.8f));
        potPrefab.AddComponent<IchirakuPot>();
        potPrefab.AddComponent<IchirakuShelter>();
        if (models) IchirakuPot.Steam(potPrefab);

        // The BeetleQueen hull asks the director for a node with room for a large body, and
        // occupyPosition keeps other spawns off that node. Nodes flagged NoChestSpawn are
        // excluded. Orientation is left upright, so the pot offset stays level.
        cartCard = ScriptableObject.CreateInstance<InteractableSpawnCard>();
        cartCard.name = "iscIchirakuCart";
        cartCard.prefab = cart;
        cartCard.sendOverNetwork = true;
        cartCard.hullSize = HullClassification.BeetleQueen;
        cartCard.nodeGraphType = RoR2.Navigation.MapNodeGroup.GraphType.Ground;
        cartCard.requiredFlags = RoR2.Navigation.NodeFlags.None;
        cartCard.forbiddenFlags = RoR2.Navigation.NodeFlags.NoChestSpawn;
        cartCard.occupyPosition = true;
        cartCard.orientToFloor = false;
        cartCard.slightlyRandomizeOrientation = false;

        // pendingLoop -1 can never equal a loop count, so no cart is due until the valley sets it
        // again.
        Run.onRunStartGlobal += _ => { pendingLoop = -1; lastOrder = 1; };
        // Both handlers return at once unless this is the server.
        Stage.onServerStageBegin += OnStage;
        SceneDirector.onPostPopulateSceneServer += Place;

        // A station that would not serve the activator shows as not available,
        // and a customer already served hears Teuchi's line instead of the panel.
        On.RoR2.PickupPickerController.GetInteractability += (orig, self, activator) =>
        {
            // Only an already available picker is narrowed. Pickers without an IStation component,
            // and stations that serve the activator, keep the original result.
            Interactability base_ = orig(self, activator);
            if (base_ != Interactability.Available) return base_;
            IStation machine = self.GetComponent<IStation>();
            return machine == null || machine.Serves(activator) ? base_ : Interactability.ConditionsNotMet;
        };
        On.RoR2.PickupPickerController.OnInteractionBegin += (orig, self, activator) =>
        {
            // Only the cart's trade component gates opening; other pickers go straight to the
            // original. A customer already served gets the refusal line, which is broadcast to
            // every player, and the panel stays closed.
            IchirakuTrade stall = self.GetComponent<IchirakuTrade>();
            if (stall && !stall.Opens(activator)) { Say(Token + "USED"); return; }
            orig(self, activator);
        };
    }

    private static void OnStage(Stage stage)
    {
        if (!NetworkServer.active || !Run.instance || !stage || !stage.sceneDef) return;
        // Only the final valley schedules the cart.
        if (stage.sceneDef.cachedName != "zfinalvalley") return;

        // After the valley, Teuchi turns up on a later stage of the same loop.
        Xoroshiro128Plus rng = new(Run.instance.seed ^ ((ulong)(Run.instance.stageClearCount + 1) * 15485907386658061715ul));
        // Place acts only while the run's loop count still equals this value.
        pendingLoop = Run.instance.loopClearCount;
        // The generator above is seeded from the run seed and the clear count, so the same run and
        // visit always draw the same stage. RangeInt excludes its upper bound, so the order runs
        // from lastOrder + 1 up to 5. For example, after lastOrder 3 the range is 4 to 6, giving 4
        // or 5, and from lastOrder 4 upward it is always 5.
        pendingOrder = rng.RangeInt(Mathf.Clamp(lastOrder + 1, 1, 5), 6);
        Log.Info($"Ichiraku: the valley on stage {lastOrder} of the loop, Teuchi on stage {pendingOrder}");
    }

    private static void Place(SceneDirector director)
    {
        if (!NetworkServer.active || !Run.instance || !SceneInfo.instance) return;

        SceneDef scene = SceneInfo.instance.sceneDef;
        // Teleporter scenes only.
        if (!scene || scene.sceneType != SceneType.Stage || scene.stageOrder < 1) return;
        // Recorded for every teleporter scene, even when no cart is due, so the next valley visit
        // starts its range from the latest stage order.
        lastOrder = scene.stageOrder;
        // A different loop count means no cart, whether nothing is pending (-1) or the run has
        // moved on to a later loop.
        if (pendingLoop != Run.instance.loopClearCount) return;
        // Using >= rather than == lets the cart turn up on the first later stage of the loop when
        // the drawn stage is skipped.
        if (scene.stageOrder < pendingOrder) return;
        // When nobody carries one, pendingLoop stays set, and the next stage of the loop tries
        // again.
        if (!AnyoneCarries()) return;

        // Random placement on the spawn card's node graph, using a generator seeded from the stage
        // generator.
        GameObject cart = Spawn(new DirectorPlacementRule
        {
            placementMode = DirectorPlacementRule.PlacementMode.Random,
        }, new Xoroshiro128Plus(Run.instance.stageRng.nextUlong));
        // pendingLoop is cleared only after a successful spawn. When there is no room, the cart
        // stays due for later stages of the loop.
        if (cart)
        {
            pendingLoop = -1;
            Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = Token + "ARRIVED" });
        }
    }

    /// <summary>
    /// Returns true as soon as any player's master holds permanent Allavo scrap or any permanent
    /// Allavo item. Players without a master or an inventory are skipped.
    /// </summary>
    private static bool AnyoneCarries()
    {
        foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
        {
            Inventory inventory = player.master ? player.master.inventory : null;
            if (inventory && (inventory.GetItemCountPermanent(AllavoTier.scrap) > 0
                || AllavoTier.items.Any(item => inventory.GetItemCountPermanent(item) > 0)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Both Place and the kz_ichiraku command go through here. Returns null when there is no
    /// director, no card or no room, and then no pot is made either.
    /// </summary>
    private static GameObject Spawn(DirectorPlacementRule rule, Xoroshiro128Plus rng)
    {
        if (!DirectorCore.instance || !cartCard) return null;

        GameObject cart = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(cartCard, rule, rng));
        if (!cart)
        {
            Log.Info("Ichiraku: no room for the cart");
            return null;
        }

        // PotOffset is in cart space, so the pot turns with the cart. The ray starts 8 units above
        // that point and reaches 30 down, so it finds ground from 8 above to 22 below. Without a
        // hit, the unsnapped point is used.
        Vector3 at = cart.transform.TransformPoint(PotOffset);
        if (Physics.Raycast(at + Vector3.up * 8f, Vector3.down, out RaycastHit hit, 30f, LayerIndex.world.mask))
        {
            at = hit.point;
        }

        // The pot is spawned on the server beside the cart, facing the same way.
        GameObject pot = UnityEngine.Object.Instantiate(potPrefab, at, cart.transform.rotation);
        // The pot is placed directly rather than through the director, so no node or occupancy
        // check applies to it.
        NetworkServer.Spawn(pot);
        Log.Info($"Ichiraku at {cart.transform.position} pot at {at}");
        return cart;
    }

    /// <summary>
    /// A clone of a pickup-picker panel: the title tokens are swapped for our
    /// own, and the frame and particles are tinted toward a flame orange.
    /// </summary>
    private static GameObject Dressed(GameObject source, string name, string token)
    {
        // A missing source gives a null panel, which Init handles.
        if (!source) return null;

        // Cloned as a prefab without network registration.
        GameObject panel = PrefabAPI.InstantiateClone(source, name, false);
        foreach (LanguageTextMeshController text in panel.GetComponentsInChildren<LanguageTextMeshController>(true))
        {
            // Empty tokens and any label containing CANCEL keep their text, so the cancel button
            // still reads as a cancel.
            if (string.IsNullOrEmpty(text.token) || text.token.ToUpperInvariant().Contains("CANCEL")) continue;

            // The parent search includes inactive objects, so rows that are hidden in the prefab
            // are still recognised and skipped.
            MPButton button = text.GetComponentInParent<MPButton>(true);
            if (button && button.gameObject != panel) continue; // A row, not the frame.
            text.token = token;
        }

        // Tint the paint, not the glyph shapes.
        foreach (UnityEngine.UI.Graphic graphic in panel.GetComponentsInChildren<UnityEngine.UI.Graphic>(true))
        {
            if (graphic is TMPro.TMP_Text) continue; // glyph shapes
            MPButton owner = graphic.GetComponentInParent<MPButton>(true);
            if (owner && owner.gameObject != panel) continue; // a row keeps its own palette
            Color c = graphic.color;
            // Red is kept, green is cut to 62% and blue to 28%, with alpha unchanged. A white
            // frame (1, 1, 1) becomes (1, 0.62, 0.28), an orange.
            graphic.color = new Color(c.r, c.g * 0.62f, c.b * 0.28f, c.a);
        }

        foreach (ParticleSystem ps in panel.GetComponentsInChildren<ParticleSystem>(true))
        {
            ParticleSystem.MainModule psMain = ps.main;                                  // Re-colour THIS instance's main module.
            psMain.startColor = new Color(1f, 0.55f, 0.15f, psMain.startColor.color.a); // Alpha kept; hue forced to flame.
        }

        return panel;
    }

    /// <summary>Network identity, picker, highlight and all - the scrapper's, minus scrapping.</summary>
    private static GameObject Station(string name, GameObject model, GameObject panel, string nameToken,
                                      string contextToken, Vector3 size)
    {
        // Assembled under an INACTIVE parent, so Awake never sees half an object.
        GameObject holder = new(name + "Holder");
        holder.SetActive(false);

        GameObject station = new(name);
        station.transform.SetParent(holder.transform, false);
        // NetworkIdentity lets the station be spawned across the network.
        // NetworkUIPromptController tracks who is using the panel, and the trade reads it to find
        // its customer.
        station.AddComponent<NetworkIdentity>();
        station.AddComponent<NetworkUIPromptController>();

        PickupPickerController picker = station.AddComponent<PickupPickerController>();
        picker.panelPrefab = panel;
        picker.cutoffDistance = 12f;
        picker.contextString = contextToken;
        // Fresh, empty events: IchirakuTrade adds listeners to these in Awake, which needs them to
        // be non-null.
        picker.onServerInteractionBegin = new GenericInteraction.InteractorUnityEvent();
        picker.onPickupSelected = new PickupPickerController.PickupIndexUnityEvent();
        picker.onUniquePickupSelected = new PickupPickerController.UniquePickupUnityEvent();

        GenericDisplayNameProvider nameProvider = station.AddComponent<GenericDisplayNameProvider>();
        nameProvider.displayToken = nameToken;
        // The root's locator points at the root itself, and every collider on the model gets a
        // locator pointing back here as well.
        station.AddComponent<EntityLocator>().entity = station;

        Renderer picked = null;
        if (model)
        {
            // Parented without keeping world position, so the model sits at the station's origin.
            // picked is the first renderer found, and it is used for the storm look and the
            // highlight.
            GameObject mesh = UnityEngine.Object.Instantiate(model, station.transform, false);
            mesh.name = "Model";
            picked = mesh.GetComponentInChildren<Renderer>(true);
            // Materials on the valley's storm shader get the valley's look.
            foreach (Material m in picked.sharedMaterials)
            {
                if (m && m.shader.name == "Quanenia/ValleyStorm")
                    FinalValley.ValleyLook.StormLook(m);
            }
            // Each mesh gets a collider built from its own shared mesh, so the body is solid
            // wherever it is drawn.
            foreach (MeshFilter filter in mesh.GetComponentsInChildren<MeshFilter>(true))
            {
                filter.gameObject.AddComponent<MeshCollider>().sharedMesh = filter.sharedMesh;
            }
            // One station, one interactable: every collider in the mesh gets the
            // station's locator and layer, or the body is solid but nothing to look at.
            foreach (Collider collider in mesh.GetComponentsInChildren<Collider>(true))
            {
                collider.gameObject.layer = LayerIndex.world.intVal;
                collider.gameObject.AddComponent<EntityLocator>().entity = station;
            }
        }
        else
        {
            GameObject placeholder = GameObject.CreatePrimitive(PrimitiveType.Cube);
            placeholder.name = "Model";
            placeholder.transform.SetParent(station.transform, false);
            // Raised by half its height, so the cube rests on the station's origin. For the cart,
            // 2.8 tall, the centre sits at 1.4.
            placeholder.transform.localPosition = Vector3.up * size.y * 0.5f;
            placeholder.transform.localScale = size;
            placeholder.layer = LayerIndex.world.intVal;
            placeholder.AddComponent<EntityLocator>().entity = station;
            picked = placeholder.GetComponent<Renderer>();
        }

        if (picked)
        {
            // Only the picked renderer is outlined, even when the model has several.
            Highlight highlight = station.AddComponent<Highlight>();
            highlight.targetRenderer = picked;
            highlight.strength = 1f;
            highlight.highlightColor = Highlight.HighlightColor.interactive;
        }

        // A networked prefab the caller keeps, cloned while still dormant.
        GameObject prefab = PrefabAPI.InstantiateClone(station, name, true);
        // The holder and the station under it are only scaffolding; callers keep the clone.
        UnityEngine.Object.Destroy(holder);
        return prefab;
    }

    /// <summary>
    /// Teuchi's figure, parented to the cart, with the component that lets him talk.
    /// </summary>
    private static void Teuchi(GameObject cart, GameObject model)
    {
        if (!model) return;

        GameObject figure = UnityEngine.Object.Instantiate(model, cart.transform, false);
        figure.name = "Teuchi";
        // Set in cart space, so every spawned cart copy carries the figure in the same spot behind
        // the counter.
        figure.transform.localPosition = TeuchiAt;
        figure.transform.localRotation = Quaternion.Euler(0f, TeuchiFacing, 0f);
        // Storm-shader materials get the valley look here too, searching inactive renderers as
        // well.
        foreach (Renderer r in figure.GetComponentsInChildren<Renderer>(true))
            foreach (Material m in r.sharedMaterials)
                if (m && m.shader.name == "Quanenia/ValleyStorm") FinalValley.ValleyLook.StormLook(m);
        cart.AddComponent<IchirakuTalk>();
    }

    // ---- Teuchi: what there is to eat, and what it costs ----

    /// <summary>
    /// The kitchen is stocked from Allavo's OWN pool and from nothing else: only
    /// items the customer can still take are offered, and held items are weighted
    /// in more heavily than new ones.
    /// </summary>
    internal static List<ItemDef> Offer(Inventory inventory, Xoroshiro128Plus rng)
    {
        // Each eligible item is added once, with weight 3 if owned and 1 if not. For example, with
        // two owned and three new eligible items the weights are 3, 3, 1, 1, 1, so the first draw
        // lands on an owned item 6 times in 9.
        WeightedSelection<ItemDef> pool = new(8);
        foreach (ItemDef item in AllavoTier.items)
        {
            if (CanTake(inventory, item))
            {
                pool.AddChoice(item, inventory.GetItemCountPermanent(item) > 0 ? HeldWeight : 1f);
            }
        }

        List<ItemDef> drawn = new();
        // Draws without replacement: each chosen item is removed before the next draw. A menu
        // therefore never repeats an item, it holds every eligible item when there are four or
        // fewer, and an empty pool gives an empty menu.
        while (drawn.Count < Offered && pool.Count > 0)
        {
            int chosen = pool.EvaluateToChoiceIndex(rng.nextNormalizedFloat);
            drawn.Add(pool.GetChoice(chosen).value);
            pool.RemoveChoice(chosen);
        }
        return drawn;
    }

    /// <summary>
    /// An item can be taken while the stack is below three and there is
    /// something to pay for it with.
    /// </summary>
    internal static bool CanTake(RoR2.Inventory inventory, ItemDef item)
    {
        // Payment is called with no generator only to learn whether some payment exists. For
        // example, someone who owns one copy of A and nothing else cannot take A, since it would
        // have to pay for itself. They can take any other item with a stack below 3, paying with
        // A.
        return inventory.GetItemCountPermanent(item) < 3 && Payment(inventory, item, null);
    }

    /// <summary>
    /// Allavo scrap first: while you own one, it is what Teuchi will take.
    /// Otherwise one Allavo item is paid, weighted toward what you have more of -
    /// but NEVER the one you ordered.
    /// </summary>
    internal static ItemDef Payment(Inventory inventory, ItemDef chosen, Xoroshiro128Plus rng)
    {
        // Any Allavo scrap settles the payment, whatever was ordered.
        if (inventory.GetItemCountPermanent(AllavoTier.scrap) > 0) return AllavoTier.scrap;

        WeightedSelection<ItemDef> pool = new(8);
        foreach (ItemDef item in AllavoTier.items)
        {
            int have = inventory.GetItemCountPermanent(item);
            // The weight is the count held. For example, with 2 of A and 1 of B, ordering C pays
            // with A two times in three and with B one time in three.
            if (item != chosen && have > 0) pool.AddChoice(item, have);
        }

        if (pool.Count == 0) return null;   // Nothing else owned - this is no trade at all.
        // Without a generator, the first owned item is returned, and CanTake only tests it for
        // null. The trade passes its own generator for the real draw.
        return rng == null ? pool.GetChoice(0).value : pool.Evaluate(rng.nextNormalizedFloat);
    }

    internal static Inventory InventoryOf(Interactor activator)
    {
        // Null for a null activator or for one with no body.
        CharacterBody body = activator ? activator.GetComponent<CharacterBody>() : null;
        return body ? body.inventory : null;
    }

    /// <summary>
    /// The purchase, finished server-side and with the payment ALREADY taken:
    /// the item flies over from the station and the pickup message is sent.
    /// </summary>
    internal static void Grant(CharacterMaster master, ItemDef item, Vector3 from)
    {
        // The payment must already be gone. The transfer orb delivers one of the item to the
        // inventory from the given point, and the pickup message is sent straight away.
        ItemTransferOrb.DispatchItemTransferOrb(from, master.inventory, item.itemIndex, 1);
        PickupIndex pickup = PickupCatalog.FindPickupIndex(item.itemIndex);
        GenericPickupController.SendPickupMessage(master, new UniquePickup(pickup));
    }

    internal static void Say(string token)
    {
        // Broadcast to every player, not only to the one at the station.
        Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = token });
    }

    [ConCommand(commandName = "kz_pick", flags = ConVarFlags.ExecuteOnServer, helpText = "Allavo dev: kz_pick n = choose that option on the Ichiraku panel that's open")]
    private static void CCPick(ConCommandArgs args)
    {
        // The index goes to the first picker that has an IStation component and whose prompt is in
        // use, so when several panels are open only one of them gets the choice.
        foreach (PickupPickerController picker in UnityEngine.Object.FindObjectsOfType<PickupPickerController>())
        {
            if (picker.GetComponent<IStation>() == null) continue;
            NetworkUIPromptController prompt = picker.GetComponent<NetworkUIPromptController>();
            if (prompt.inUse) { picker.SubmitChoice(args.GetArgInt(0)); return; }
        }
        Log.Info("kz_pick: no Ichiraku panel open");
    }

    [ConCommand(commandName = "kz_ichiraku", flags = ConVarFlags.ExecuteOnServer, helpText = "Allavo dev: Teuchi's cart and pot in front of you")]
    private static void CCIchiraku(ConCommandArgs args)
    {
        CharacterBody body = args.senderBody;
        if (!Run.instance || !body) return;

        // The aim is flattened to horizontal, and the point 8 units ahead of the feet is dropped
        // onto ground found from 10 above, within 80 down. Without a hit, the flat point is used.
        Vector3 ahead = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
        ahead.y = 0f;
        Vector3 at = body.footPosition + ahead.normalized * 8f;
        if (Physics.Raycast(at + Vector3.up * 10f, Vector3.down, out RaycastHit hit, 80f, LayerIndex.world.mask))
            at = hit.point;

        // Direct placement at that point skips the valley schedule and the carrier check; the pot
        // still goes beside the cart.
        Spawn(new DirectorPlacementRule
        {
            placementMode = DirectorPlacementRule.PlacementMode.Direct,
            position = at,
        }, new Xoroshiro128Plus(Run.instance.stageRng.nextUlong));
    }

    internal static void Texts(Language language, bool spanish)
    {
        // Both languages are set in one pass: spanish picks the Spanish string, otherwise English.
        // The cart's name reads the same in both.
        language.SetStringByToken(Token + "TEUCHI_NAME", spanish ? "Ichiraku Ramen" : "Ichiraku Ramen");
        language.SetStringByToken(Token + "TEUCHI_CONTEXT", spanish ? "Hablar con Teuchi" : "Talk to Teuchi");
        language.SetStringByToken(Token + "POT_NAME", spanish ? "Olla de caldo de Ichiraku" : "Ichiraku's Broth Pot");
        language.SetStringByToken(Token + "POT_CONTEXT", spanish ? "Echar un objeto Allavo al caldo" : "Drop a Allavo item into the broth");
        language.SetStringByToken(Token + "TEUCHI_PANEL", spanish ? "¿Qué te pongo hoy?" : "What'll it be today?");
        language.SetStringByToken(Token + "POT_PANEL", spanish ? "¿Qué echas al caldo?" : "What goes in the broth?");
        language.SetStringByToken(Token + "ARRIVED", spanish
            ? "<style=cIsUtility>Huele a ramen por aquí cerca...</style>"
            : "<style=cIsUtility>You smell ramen somewhere nearby...</style>");
        language.SetStringByToken(Token + "USED", spanish
            ? "<style=cIsUtility>Teuchi:</style> ¡Un cambio por cliente, que hay cola!"
            : "<style=cIsUtility>Teuchi:</style> One trade per customer, there's a queue!");
        language.SetStringByToken(Token + "NOTHING", spanish
            ? "<style=cIsUtility>Teuchi:</style> Hoy no tengo nada que ofrecerte por eso."
            : "<style=cIsUtility>Teuchi:</style> I've got nothing to offer you for that today.");
    }
}
