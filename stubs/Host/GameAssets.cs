// Stand-in for the game's own content (RoR2): its stages (levels with ground, nodes, a Director and a teleporter), monsters, chests, portals, effects and item art under their addresses, the HUD and the music.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Paths = RoR2BepInExPack.GameAssetPathsBetter;

namespace StandIn
{
    public static class GameAssets
    {
        static bool registered;
        static InteractableSpawnCard teleporter;

        // The stages by order, each with its monster pool's address and monsters by category (champions first).
        static readonly (string scene, int order, string pool, string dccs, string[] champions, string[] minibosses, string[] basic)[] stages =
        {
            ("golemplains", 1, Paths.RoR2_Base_golemplains.dpGolemplainsMonsters_asset, Paths.RoR2_Base_golemplains.dccsGolemplainsMonsters_asset,
                new[] { "cscTitanGolemPlains", "cscVagrant" }, new[] { "cscGolem" }, new[] { "cscBeetle", "cscLemurian", "cscLesserWisp" }),
            ("goolake", 2, null, Paths.RoR2_Base_goolake.dccsGooLakeMonsters_asset, new[] { "cscVagrant" }, new[] { "cscGolem" }, new[] { "cscBeetle" }),
            ("frozenwall", 3, Paths.RoR2_Base_frozenwall.dpFrozenWallMonsters_asset, Paths.RoR2_Base_frozenwall.dccsFrozenWallMonsters_asset,
                new[] { "cscVagrant" }, new[] { "cscLemurianBruiser" }, new[] { "cscLemurian", "cscJellyfish" }),
            ("wispgraveyard", 3, Paths.RoR2_Base_wispgraveyard.dpWispGraveyardMonsters_asset, Paths.RoR2_Base_wispgraveyard.dccsWispGraveyardMonsters_asset,
                new[] { "cscBeetleQueen" }, new[] { "cscGreaterWisp" }, new[] { "cscLesserWisp", "cscJellyfish" }),
            ("dampcave", 4, Paths.RoR2_Base_dampcave.dpDampCaveMonsters_asset, Paths.RoR2_Base_dampcave.dccsDampCaveMonsters_asset,
                new[] { "cscBeetleQueen" }, new[] { "cscBison" }, new[] { "cscHermitCrab", "cscMiniMushroom" }),
            ("skymeadow", 5, null, Paths.RoR2_Base_skymeadow.dccsSkyMeadowMonsters_asset, new[] { "cscTitanGolemPlains" }, new[] { "cscGolem" }, new[] { "cscLesserWisp" }),
        };

        // The game's assets, there before the loader wakes the plug-ins (once).
        public static void Register()
        {
            if (registered) return;
            registered = true;
            var scenes = new List<SceneDef>();
            // Every stage here shares the same two tracks as its main and boss music; in the game
            // each stage names its own main track.
            var tracks = new[] { Track("muSong13"), Track("muSong16") };
            foreach (var s in stages)
            {
                var def = ScriptableObject.CreateInstance<SceneDef>();
                def.name = def.cachedName = s.scene;
                def.sceneType = SceneType.Stage;
                def.stageOrder = s.order;
                def.validForRandomSelection = true;
                def.nameToken = "MAP_" + s.scene.ToUpperInvariant() + "_TITLE";
                def.mainTrack = tracks[0]; def.bossTrack = tracks[1];
                scenes.Add(def);
                Monsters(s.pool, s.dccs, s.champions, s.minibosses, s.basic);
            }
            // Two of the game's boss-tier items (what a boss drops).
            var items = new[] { "Knurl", "BeetleGland" }.Select(n =>
            {
                var item = ScriptableObject.CreateInstance<ItemDef>();
                item.name = n;
                item.deprecatedTier = ItemTier.Boss;
                item.nameToken = "ITEM_" + n.ToUpperInvariant() + "_NAME";
                return item;
            }).ToArray();
            var provider = new Provider(scenes.ToArray(), tracks, items);
            // The monsters' masters and bodies are the game's own content too (found by name in the catalogs).
            provider.pack.masterPrefabs.Add(monsters.Values.Where(c => c).Select(c => c.prefab).ToArray());
            provider.pack.bodyPrefabs.Add(monsters.Values.Where(c => c).Select(c => c.prefab.GetComponent<CharacterMaster>().bodyPrefab).ToArray());
            // Its first expansion (DLC1), with its On and Off icons.
            var dlc1 = ScriptableObject.CreateInstance<RoR2.ExpansionManagement.ExpansionDef>();
            dlc1.name = "DLC1";
            dlc1.nameToken = "DLC1_NAME";
            // Both expansion icons are blank 2x2 textures, not the game's art.
            dlc1.iconSprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            dlc1.disabledIconSprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            provider.pack.expansionDefs.Add(new[] { dlc1 });
            ContentManager.collectContentPackProviders += add => add(provider);

            Addressables.Register(Paths.RoR2_Base_Common.Director_prefab, Director(true));
            var portal = Prefab("PortalGoldshores", typeof(SceneExitController), typeof(GenericDisplayNameProvider), typeof(GenericInteraction));
            Addressables.Register(Paths.RoR2_Base_PortalGoldshores.PortalGoldshores_prefab, portal);
            Addressables.Register(Paths.RoR2_Base_PortalGoldshores.iscGoldshoresPortal_asset, Card<InteractableSpawnCard>("iscGoldshoresPortal", portal, HullClassification.Golem, 0));
            Addressables.Register(Paths.RoR2_Base_PortalMS.PortalMS_prefab, Prefab("PortalMS", typeof(SceneExitController), typeof(GenericDisplayNameProvider), typeof(GenericInteraction)));
            var shopPortal = Prefab("PortalShop", typeof(SceneExitController), typeof(GenericDisplayNameProvider), typeof(GenericInteraction));
            Addressables.Register(Paths.RoR2_Base_PortalShop.PortalShop_prefab, shopPortal);
            Addressables.Register(Paths.RoR2_Base_PortalShop.iscShopPortal_asset, Card<InteractableSpawnCard>("iscShopPortal", shopPortal, HullClassification.Golem, 0));
            // The logbook card: it drops and despawns; its child's trigger grants the unlock, its book is the visual.
            var log = Prefab("LogPickup", typeof(Rigidbody), typeof(SphereCollider), typeof(TeamFilter), typeof(DestroyOnTimer));
            var touch = new GameObject("PickupTrigger", typeof(BoxCollider), typeof(UnlockPickup));
            touch.GetComponent<BoxCollider>().isTrigger = true;
            touch.transform.SetParent(log.transform, false);
            var book = new GameObject("Book", typeof(MeshFilter), typeof(MeshRenderer));
            // The book's mesh is an empty Mesh that only carries the game model's name.
            book.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = "mdlLogBook" };
            book.transform.SetParent(log.transform, false);
            Addressables.Register(Paths.RoR2_Base_Common.LogPickup_prefab, log);
            // Golem Plains' post-processing profile (its colour grading and RampFog), which stages borrow by address.
            var plains = ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.PostProcessProfile>();
            plains.name = "ppSceneGolemplains";
            plains.AddSettings<UnityEngine.Rendering.PostProcessing.ColorGrading>();
            plains.AddSettings<RampFog>();
            Addressables.Register(Paths.RoR2_Base_title_PostProcessing.ppSceneGolemplains_asset, plains);
            var newt = Prefab("NewtStatue", typeof(PurchaseInteraction), typeof(PortalStatueBehavior), typeof(UnlockableGranter), typeof(GenericInspectInfoProvider));
            var altar = newt.GetComponent<PurchaseInteraction>();
            altar.costType = CostTypeIndex.LunarCoin; altar.cost = 1;
            var inspect = ScriptableObject.CreateInstance<InspectDef>();
            inspect.name = "idNewtStatue";
            newt.GetComponent<GenericInspectInfoProvider>().InspectInfo = inspect;
            new GameObject("InfectionMesh").transform.SetParent(newt.transform, false);
            Addressables.Register(Paths.RoR2_Base_NewtStatue.NewtStatue_prefab, newt);
            var chests = new[] { Chest("Chest1", 25, 15), Chest("Chest2", 50, 30), Chest("GoldChest", 400, 50), null };
            var shop = Prefab("TripleShopLarge", typeof(MultiShopController));
            shop.GetComponent<MultiShopController>().baseCost = 50;
            chests[3] = Card<InteractableSpawnCard>("iscTripleShopLarge", shop, HullClassification.Golem, 40);
            foreach (var chest in chests) chest.forbiddenFlags = NodeFlags.NoChestSpawn;
            Addressables.Register(Paths.RoR2_Base_Chest1.iscChest1_asset, chests[0]);
            Addressables.Register(Paths.RoR2_Base_Chest2.iscChest2_asset, chests[1]);
            Addressables.Register(Paths.RoR2_Base_GoldChest.iscGoldChest_asset, chests[2]);
            Addressables.Register(Paths.RoR2_Base_TripleShopLarge.iscTripleShopLarge_asset, chests[3]);
            // The plains' interactables: its chests in one selection.
            var deck = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            deck.name = "dccsGolemplainsInteractables";
            deck.categories = new[] { new DirectorCardCategorySelection.Category { name = "Chests", selectionWeight = 45f,
                cards = chests.Select(c => new DirectorCard { spawnCard = c, selectionWeight = c == chests[2] ? 1 : 10 }).ToArray() } };
            Addressables.Register(Paths.RoR2_Base_golemplains.dpGolemplainsInteractables_asset, Pool("dpGolemplainsInteractables", deck));
            var geyser = Prefab("Geyser");
            new GameObject("JumpVolume").AddComponent<JumpVolume>().transform.SetParent(geyser.transform, false);
            Addressables.Register(Paths.RoR2_Base_Common_Props.Geyser_prefab, geyser);
            // These effect prefabs are bare objects with only a NetworkIdentity (TeamWarCryAura
            // adds a TemporaryVisualEffect), without the game's particles or visuals.
            Addressables.Register(Paths.RoR2_Base_Bandit2.Bandit2SmokeBomb_prefab, Prefab("Bandit2SmokeBomb"));
            LegacyResourcesAPI.Register("Prefabs/Effects/ShrineUseEffect", Prefab("ShrineUseEffect"));
            LegacyResourcesAPI.Register("Prefabs/Effects/HippoRezEffect", Prefab("HippoRezEffect"));
            LegacyResourcesAPI.Register("Prefabs/TemporaryVisualEffects/TeamWarCryAura", Prefab("TeamWarCryAura", typeof(TemporaryVisualEffect)));
            // The boss tier with its art (icon background, highlight, droplet of particles, a trail and a light), and the scrap's icon and model.
            var bossTier = ScriptableObject.CreateInstance<ItemTierDef>();
            bossTier.name = "BossTierDef";
            bossTier.tier = ItemTier.Boss;
            bossTier.bgIconTexture = Plain("texBossBGIcon", Color.white);
            bossTier.highlightPrefab = Prefab("HighlightBossItem", typeof(RoR2.UI.HighlightRect));
            bossTier.highlightPrefab.GetComponent<RoR2.UI.HighlightRect>().highlightColor = Color.yellow;
            bossTier.dropletDisplayPrefab = Prefab("BossOrb", typeof(ParticleSystem), typeof(TrailRenderer), typeof(Light));
            new GameObject("Sparks", typeof(ParticleSystem)).transform.SetParent(bossTier.dropletDisplayPrefab.transform, false);
            Addressables.Register(Paths.RoR2_Base_Common.texBossBGIcon_png, bossTier.bgIconTexture);
            Addressables.Register(Paths.RoR2_Base_Common.BossTierDef_asset, bossTier);
            Addressables.Register(Paths.RoR2_Base_Common.BossOrb_prefab, bossTier.dropletDisplayPrefab);
            Addressables.Register(Paths.RoR2_Base_Scrap.texScrapYellowIcon_png, Plain("texScrapYellowIcon", Color.yellow));
            var scrap = Prefab("PickupScrap", typeof(MeshFilter), typeof(MeshRenderer));
            // The scrap's material uses Unity's built-in Standard shader rather than the game's
            // own deferred shader.
            scrap.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "matScrap" };
            Addressables.Register(Paths.RoR2_Base_Scrap.PickupScrap_prefab, scrap);
            // The music controller the game keeps playing in every scene.
            Object.DontDestroyOnLoad(new GameObject("MusicController", typeof(MusicController)));
            // The teleporter carries only TeleporterInteraction, without the holdout zone or boss
            // group the game's teleporter has.
            var tp = Prefab("Teleporter1", typeof(TeleporterInteraction));
            teleporter = Card<InteractableSpawnCard>("iscTeleporter", tp, HullClassification.Golem, 0);
            teleporter.requiredFlags = NodeFlags.TeleporterOK;

            SceneManager.sceneLoaded += (scene, mode) => { if (stages.Any(s => s.scene == scene.name)) Level(scene); };
            // Every stage shows the local player's HUD, and has its Director on the server (a vanilla stage's holds the teleporter's card).
            Stage.onStageStartGlobal += stage =>
            {
                if (RoR2.UI.HUD.readOnlyInstanceList.Count == 0) Hud();
                if (!NetworkServer.active || DirectorCore.instance) return;
                var director = Director(false);
                if (stage.sceneDef && stages.Any(s => s.scene == stage.sceneDef.cachedName)) director.GetComponent<SceneDirector>().teleporterSpawnCard = teleporter;
            };
        }

        // The HUD with its boss health bar: a container (shown while a boss is) holding the fill image.
        static void Hud()
        {
            // This HUD holds only the boss health bar; the game's HUD prefab carries many more
            // panels.
            var hud = new GameObject("HUDSimple(Clone)").AddComponent<RoR2.UI.HUD>();
            var bar = new GameObject("BossHealthBar", typeof(RectTransform)).AddComponent<RoR2.UI.HUDBossHealthBarController>();
            bar.transform.SetParent(hud.transform, false);
            bar.container = new GameObject("Container", typeof(RectTransform));
            bar.container.transform.SetParent(bar.transform, false);
            bar.container.SetActive(false);
            bar.fillRectImage = new GameObject("FillRect", typeof(RectTransform)).AddComponent<UnityEngine.UI.Image>();
            bar.fillRectImage.transform.SetParent(bar.container.transform, false);
        }

        // A readable texture of one colour.
        static Texture2D Plain(string name, Color colour)
        {
            var texture = new Texture2D(16, 16, TextureFormat.RGBA32, false) { name = name };
            texture.SetPixels(Enumerable.Repeat(colour, 16 * 16).ToArray());
            return texture;
        }

        static MusicTrackDef Track(string name)
        {
            var track = ScriptableObject.CreateInstance<MusicTrackDef>();
            track.name = track.cachedName = name;
            return track;
        }

        // A prefab (asleep under an inactive holder that survives scene loads) with a NetworkIdentity and the given components.
        static GameObject holder;
        static GameObject Prefab(string name, params System.Type[] components)
        {
            if (!holder)
            {
                holder = new GameObject("GameAssets");
                holder.SetActive(false);
                Object.DontDestroyOnLoad(holder);
            }
            var go = new GameObject(name);
            go.transform.SetParent(holder.transform, false);
            go.AddComponent<NetworkIdentity>();
            foreach (var c in components) go.AddComponent(c);
            return go;
        }

        static T Card<T>(string name, GameObject prefab, HullClassification hull, int cost) where T : SpawnCard
        {
            var card = ScriptableObject.CreateInstance<T>();
            card.name = name;
            card.prefab = prefab;
            card.hullSize = hull;
            card.directorCreditCost = cost;
            card.sendOverNetwork = true;
            card.occupyPosition = true;
            return card;
        }

        static InteractableSpawnCard Chest(string name, int cost, int credits)
        {
            var chest = Prefab(name, typeof(PurchaseInteraction));
            var purchase = chest.GetComponent<PurchaseInteraction>();
            purchase.costType = CostTypeIndex.Money; purchase.cost = cost; purchase.automaticallyScaleCostWithDifficulty = true;
            purchase.displayNameToken = name.ToUpperInvariant() + "_NAME";
            return Card<InteractableSpawnCard>("isc" + name, chest, HullClassification.Human, credits);
        }

        // The Director: scene and combat directors (the prefab's copy starts with its own identity).
        static GameObject Director(bool prefab)
        {
            var go = prefab ? Prefab("Director") : new GameObject("Director");
            go.AddComponent<DirectorCore>();
            go.AddComponent<SceneDirector>();
            go.AddComponent<CombatDirector>();
            go.AddComponent<CombatDirector>();
            return go;
        }

        // A stage's monsters: a master and body per spawn card (kept under the card's address), a selection and a pool of it.
        static void Monsters(string poolKey, string dccsKey, params string[][] byCategory)
        {
            string[] names = { "Champions", "Minibosses", "Basic Monsters" };
            var dccs = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            dccs.name = dccsKey.Substring(dccsKey.LastIndexOf('/') + 1).Replace(".asset", "");
            dccs.categories = byCategory.Select((cards, i) => new DirectorCardCategorySelection.Category
            {
                name = names[i], selectionWeight = i == 2 ? 4f : 2f,
                cards = cards.Select(c => new DirectorCard { spawnCard = Monster(c, i), selectionWeight = 1 }).ToArray(),
            }).ToArray();
            Addressables.Register(dccsKey, dccs);
            if (poolKey == null) return;
            Addressables.Register(poolKey, Pool(poolKey.Substring(poolKey.LastIndexOf('/') + 1).Replace(".asset", ""), dccs));
        }

        static DccsPool Pool(string name, DirectorCardCategorySelection dccs)
        {
            var pool = ScriptableObject.CreateInstance<DccsPool>();
            pool.name = name;
            // A single Standard category whose entry is always included; the game's monster pools
            // also hold entries that apply only when an expansion is enabled.
            pool.poolCategories = new[] { new DccsPool.Category { name = "Standard", categoryWeight = 1f,
                alwaysIncluded = new[] { new DccsPool.PoolEntry { dccs = dccs, weight = 1f } },
                includedIfConditionsMet = new DccsPool.ConditionalPoolEntry[0], includedIfNoConditionsMet = new DccsPool.PoolEntry[0] } };
            return pool;
        }

        static readonly Dictionary<string, CharacterSpawnCard> monsters = new Dictionary<string, CharacterSpawnCard>();
        static CharacterSpawnCard Monster(string cardName, int category)
        {
            if (monsters.TryGetValue(cardName, out var known) && known) return known;
            string name = cardName.Substring(3);
            // Bodies and masters get only these components, with no model, skills or AI
            // controller, unlike the game's monster prefabs.
            var body = Prefab(name + "Body", typeof(CharacterBody), typeof(HealthComponent));
            var master = Prefab(name + "Master", typeof(Inventory), typeof(CharacterMaster));
            master.GetComponent<CharacterMaster>().bodyPrefab = body;
            // Hull and director cost are fixed by category here (champions 300 on the BeetleQueen
            // hull, minibosses 40 and basic monsters 10 on the Human hull), whereas each of the
            // game's monster cards sets its own.
            var card = Card<CharacterSpawnCard>(cardName, master, category == 0 ? HullClassification.BeetleQueen : HullClassification.Human, category == 0 ? 300 : category == 1 ? 40 : 10);
            card.occupyPosition = false;
            var key = typeof(Paths.RoR2_Base_Common).Assembly.GetTypes().Where(t => t.Namespace == typeof(Paths.RoR2_Base_Common).Namespace)
                .Select(t => t.GetField(cardName + "_asset")).FirstOrDefault(f => f != null)?.GetValue(null) as string;
            if (key != null) Addressables.Register(key, card);
            return monsters[cardName] = card;
        }

        // A vanilla stage's level: flat ground round the origin and its ground nodes every 10 m.
        static void Level(Scene scene)
        {
            // Every vanilla stage gets the same 200 by 200 m box as ground instead of its own
            // terrain; centred at y = -1 with a height of 2, its top lies at y = 0, where the
            // nodes sit.
            var ground = new GameObject("Ground") { layer = LayerIndex.world.intVal };
            ground.transform.position = Vector3.down;
            ground.AddComponent<BoxCollider>().size = new Vector3(200f, 2f, 200f);
            var nodes = new List<MapNode>();
            // 17 by 17 = 289 nodes, 10 m apart from -80 to 80 on both axes, each marked
            // TeleporterOK; in the game only some of a stage's nodes allow the teleporter.
            for (int x = -80; x <= 80; x += 10)
                for (int z = -80; z <= 80; z += 10)
                {
                    var node = new GameObject("MapNode").AddComponent<MapNode>();
                    node.transform.position = new Vector3(x, 0f, z);
                    node.flags = NodeFlags.TeleporterOK;
                    nodes.Add(node);
                }
            var graph = ScriptableObject.CreateInstance<NodeGraph>();
            graph.SetNodes(new ReadOnlyCollection<MapNode>(nodes), null);
            foreach (var node in nodes) Object.DestroyImmediate(node.gameObject);
            var info = new GameObject("SceneInfo").AddComponent<SceneInfo>();
            typeof(SceneInfo).GetField("groundNodesAsset", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(info, graph);
        }

        // The game's own content pack: its stages, music, items, monsters and expansion.
        class Provider : IContentPackProvider
        {
            public readonly ContentPack pack = new ContentPack();
            public Provider(SceneDef[] scenes, MusicTrackDef[] tracks, ItemDef[] items) { pack.sceneDefs.Add(scenes); pack.musicTrackDefs.Add(tracks); pack.itemDefs.Add(items); }
            public string identifier => "RoR2.BaseContent";
            public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) { yield break; }
            public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args) { ContentPack.Copy(pack, args.output); yield break; }
            public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { yield break; }
        }
    }
}
