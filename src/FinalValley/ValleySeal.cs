/*
 * Builds four seal prefabs from the game's Newt altar when loaded: two bought seals that open a
 * valley portal and two free duel seals, each marked sun or moon, and wraps each in an
 * interactable spawn card. Init needs ValleyPortal's cards to exist already, because the bought
 * seals point their PortalSpawner at them, and it hooks Place onto scene population. Place decides
 * once per loop, from a roll seeded by the run and the loop, whether a mid-run stage gets a seal,
 * and Spawn drops the chosen card through the director. The statics forced and sealLoop live for
 * the whole run and are cleared at each run start. Buying a seal hands control to ValleySealUse,
 * which arms the portal.
 */
using R2API;
using RoR2;
using RoR2.UI;
using RoR2BepInExPack;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace DravaRio.FinalValley {
    /// <summary>The Seal of Confrontation: the Newt altar cloned as one mark or the other,
    /// bought with money, with the valley's portal behind it. Placed at most once per loop
    /// on stages 3-4, by chance; the dev commands spawn it directly. It drops through
    /// ValleyPortal's card.</summary>
    internal static class ValleySeal {
        internal enum Mark { Sun, Moon }
        /// <summary>
        /// The base price in money; the bought seal has automaticallyScaleCostWithDifficulty set,
        /// so the game scales this 50 with difficulty.
        /// </summary>
        private const int Cost = 50;

        /// <summary>
        /// The bought seals' cards, one per mark. They stay null if Init returns early, and Spawn
        /// then returns null.
        /// </summary>
        internal static InteractableSpawnCard sunCard, moonCard;
        /// <summary>The duel seal's cards: the same figure, but free and carrying a
        /// ValleyDuelSeal.</summary>
        internal static InteractableSpawnCard duelSunCard, duelMoonCard;
        /// <summary>
        /// When set, this overrides the seed-chosen mark in ValleyMark. fv_seal and fv_valley set
        /// it, and each run start clears it. MarkOf never reads it, so the seals that Place puts
        /// down still follow the seed.
        /// </summary>
        internal static Mark? forced;
        private static readonly Color SunColour = new Color(1f, .72f, .25f);
        private static readonly Color MoonColour = new Color(.62f, .48f, 1f);
        /// <summary>
        /// Uniform scale that Dress gives the figure's mesh transform, so the duel seal stands
        /// larger than the bought one.
        /// </summary>
        private const float DuelScale = 1.5f;
        private const float SealScale = 1.3f;
        /// <summary>How far the mark copies grow, how bright the glowing materials are, and
        /// how much the copies' colours deepen.</summary>
        private const float MarkGrow = 1.15f, MarkGlow = 3.5f, MarkDeepen = 1.6f;
        /// <summary>
        /// The inclusive stageOrder range that Place accepts. Place also draws the loop's first
        /// eligible stage from this range.
        /// </summary>
        internal const int FirstStage = 3;
        internal const int LastStage = 4;
        /// <summary>The loop in which a seal was last placed: one per loop.</summary>
        private static int sealLoop = -1;
        /// <summary>The three-marks meshes, by mark.</summary>
        private static readonly Dictionary<Mark, Mesh> threeMarks = new Dictionary<Mark, Mesh>();
        /// <summary>
        /// The mod's prop bundle. When it is missing, Dress returns false and the seals keep the
        /// Newt figure, tinted.
        /// </summary>
        private static AssetBundle props;

        internal static void Init() {
            props = ValleyContent.Props;
            // WaitForCompletion blocks until the altar prefab has loaded, so the clones below are
            // built at once.
            var newt = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_NewtStatue.NewtStatue_prefab).WaitForCompletion();
            if (!newt || !ValleyPortal.sunCard) { Log.Error("no Newt altar or no portals: no Seal of Confrontation"); return; }
            sunCard = Card(Seal(newt, Mark.Sun, false), false);
            moonCard = Card(Seal(newt, Mark.Moon, false), false);
            duelSunCard = Card(Seal(newt, Mark.Sun, true), true);
            duelMoonCard = Card(Seal(newt, Mark.Moon, true), true);
            // Place runs after every populated scene and does its own filtering by server, stage
            // and loop.
            SceneDirector.onPostPopulateSceneServer += Place;
            // Resetting sealLoop to -1 lets loop 0 of a new run have a seal. Otherwise a seal
            // placed in loop 0 of the previous run would block it.
            Run.onRunStartGlobal += run => { forced = null; sealLoop = -1; };
        }

        /// <summary>Which mark this stage's seal is, by the run's own seed: half the runs are
        /// ruled by the sun, half by the moon, and it is the same every time this stage comes
        /// round in the run.</summary>
        internal static Mark MarkOf(int stage) {
            // Both 8-byte halves of the run's id are XORed together, and the stage count times a
            // fixed constant is mixed in. Adding one first means stage count 0 still changes the
            // mix. A fresh generator seeded with the result draws one float, so the same run and
            // stage count always give the same mark.
            var id = Run.instance.GetUniqueId().ToByteArray();
            var mix = BitConverter.ToUInt64(id, 0) ^ BitConverter.ToUInt64(id, 8) ^ ((ulong)(stage + 1) * 0x9E3779B97F4A7C15u);
            return new Xoroshiro128Plus(mix).nextNormalizedFloat < .5f ? Mark.Sun : Mark.Moon;
        }
        /// <summary>
        /// forced comes first; with no run the mark is Sun. Otherwise it is keyed on
        /// stageClearCount, the same key that Place and fv_seal pass to MarkOf.
        /// </summary>
        internal static Mark ValleyMark => forced ?? (Run.instance ? MarkOf(Run.instance.stageClearCount) : Mark.Sun);

        /// <summary>One seal: the newt's own altar with its own figure, inspect page and
        /// colours. The bought seal opens the valley's portal; the duel seal is free and
        /// carries a ValleyDuelSeal.</summary>
        private static GameObject Seal(GameObject newt, Mark mark, bool duel) {
            // The last argument registers the clone for networking, which the card's
            // sendOverNetwork needs. The name joins the kind and the mark, so all four prefabs and
            // their cards ("isc" + name) are distinct.
            var seal = PrefabAPI.InstantiateClone(newt, (duel ? "FinalValleyDuelSeal" : "FinalValleySeal") + mark, true);
            // The statue's own behaviour and unlock grant are removed, so buying the clone keeps
            // none of the Newt altar's effects.
            foreach (var stock in new Component[] { seal.GetComponent<PortalStatueBehavior>(), seal.GetComponent<UnlockableGranter>() })
                if (stock) UnityEngine.Object.DestroyImmediate(stock);
            Inspect(seal, mark, duel);
            // The clone's InfectionMesh children go.
            foreach (var child in seal.transform.Cast<Transform>().ToArray())
                if (child.name == "InfectionMesh") UnityEngine.Object.DestroyImmediate(child.gameObject);
            // When there is no bundled model, Dress returns false. StandOnFoot then lifts the
            // stock mesh instead, and the bought seal is tinted further down.
            var dressed = Dress(seal, mark, duel ? DuelScale : SealScale);
            if (!dressed) StandOnFoot(seal);
            var purchase = seal.GetComponent<PurchaseInteraction>();
            // Listeners wired into the prefab are switched off rather than removed. ValleySealUse
            // adds its own listener at runtime in Awake, so that listener stays live.
            for (var listener = 0; listener < purchase.onPurchase.GetPersistentEventCount(); listener++)
                purchase.onPurchase.SetPersistentListenerState(listener, UnityEventCallState.Off);
            // The duel seal is free, unscaled, and stays usable after the teleporter starts. It
            // returns before the portal spawner and the tint, so it has neither.
            if (duel) {
                purchase.costType = CostTypeIndex.None;
                purchase.cost = 0;
                purchase.automaticallyScaleCostWithDifficulty = false;
                purchase.displayNameToken = "QUANENIA_FINALVALLEY_DUEL_NAME";
                purchase.contextToken = "QUANENIA_FINALVALLEY_DUEL_CONTEXT";
                purchase.setUnavailableOnTeleporterActivated = false;
                // The duel seal shows no hologram.
                var hologram = seal.GetComponent("HologramProjector");
                if (hologram) UnityEngine.Object.DestroyImmediate(hologram);
                seal.AddComponent<ValleyDuelSeal>().mark = mark;
                return seal;
            }
            // The bought seal costs money, scales with difficulty, and becomes unavailable once
            // the teleporter is activated.
            purchase.costType = CostTypeIndex.Money;
            purchase.cost = Cost;
            purchase.automaticallyScaleCostWithDifficulty = true;
            purchase.displayNameToken = "QUANENIA_FINALVALLEY_SEAL_NAME";
            purchase.contextToken = "QUANENIA_FINALVALLEY_SEAL_CONTEXT";
            purchase.setUnavailableOnTeleporterActivated = true;
            seal.AddComponent<ValleySealUse>().mark = mark;
            // Set writes the spawner's fields by reflection, public or not. A missing field is
            // logged and skipped, and the rest are still set.
            var spawner = seal.AddComponent<PortalSpawner>();
            // The portal card follows the mark: a sun seal opens ValleyPortal's sun portal, a moon
            // seal its moon portal.
            Set(spawner, "portalSpawnCard", mark == Mark.Sun ? ValleyPortal.sunCard : ValleyPortal.moonCard);
            // The chance is below zero, so arming comes through WillSpawn, which ValleySealUse
            // sets when the seal is bought.
            Set(spawner, "spawnChance", -1f);
            Set(spawner, "minSpawnDistance", 10f);
            Set(spawner, "maxSpawnDistance", 40f);
            Set(spawner, "spawnMessageToken", "QUANENIA_FINALVALLEY_PORTAL_OPEN");
            Set(spawner, "previewChildName", mark == Mark.Sun ? "GoldshoresPortalIndicator" : "MSPortalIndicator");
            Set(spawner, "registerSelfToPortalRemotelyOnActivation", true);
            Set(spawner, "validStages", new string[0]);
            Set(spawner, "invalidStages", new string[0]);
            Set(spawner, "validStageTiers", new int[0]);
            // Only an undressed figure is tinted. Each renderer with a _Color gets its own copy of
            // the material, so the Newt prefab's shared materials are left as they are, and the
            // copy's name records the mark.
            if (!dressed) foreach (var renderer in seal.GetComponentsInChildren<Renderer>(true)) {
                var material = renderer.sharedMaterial;
                if (material && material.HasProperty("_Color"))
                    renderer.sharedMaterial = new Material(material) { name = material.name + mark, color = ColourOf(mark) };
            }
            return seal;
        }

        /// <summary>The seal's inspect page: a fresh InspectInfo asset on the cloned seal's
        /// provider, carrying the mark's title, description, lore, colour and preview image.
        /// The shared Newt descriptor is never edited.</summary>
        private static void Inspect(GameObject seal, Mark mark, bool duel) {
            // The provider is found by type name. The type of its InspectInfo field is the asset
            // type created below, and that type's Info field holds the page.
            var provider = seal.GetComponent("GenericInspectInfoProvider");
            if (!provider) return;
            try {
                var field = provider.GetType().GetField("InspectInfo");
                var assetType = field?.FieldType;
                var info = assetType?.GetField("Info");
                // With no Info field to fill, the provider is removed, so the seal does not show
                // the Newt's page.
                if (info == null) { UnityEngine.Object.DestroyImmediate(provider); return; }
                var asset = ScriptableObject.CreateInstance(assetType!);
                asset.name = "idFinalValleySeal" + mark + (duel ? "Duel" : "");
                // The page is read from the fresh asset, or built when it is null. If it is a
                // struct, GetValue hands back a boxed copy, so the edits below land on that box,
                // and the SetValue after them writes it back.
                var page = info.GetValue(asset) ?? Activator.CreateInstance(info.FieldType, true);
                var type = page.GetType();
                var descriptionToken = "QUANENIA_FINALVALLEY_" + (duel ? "DUEL" : "SEAL") + "_INSPECT";
                // Each field lookup is null-conditional, so a page type lacking that field just
                // skips it.
                type.GetField("TitleToken")?.SetValue(page, "QUANENIA_FINALVALLEY_" + (duel ? "DUEL_NAME" : "SEAL_NAME"));
                type.GetField("DescriptionToken")?.SetValue(page, descriptionToken);
                type.GetField("FlavorToken")?.SetValue(page, "QUANENIA_FINALVALLEY_" + (mark == Mark.Sun ? "LORE" : "NIGHT_LORE"));
                type.GetField("TitleColor")?.SetValue(page, ColourOf(mark));
                var texture = ValleyContent.Preview(mark == Mark.Sun);
                // The sprite covers the whole preview texture with a centred pivot, and is set
                // only when the texture exists.
                if (texture) type.GetField("Visual")?.SetValue(page, Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)));
                info.SetValue(asset, page);
                field.SetValue(provider, asset);
            } catch (Exception e) { Log.Warning("the seal's inspect page: " + e.Message); }
        }

        /// <summary>The seal's figure: the bundled model for the mark, its mesh given the three
        /// marks and set on the altar's own mesh at the given scale. Storm materials get the
        /// valley's look, glowing ones the mark's glow. False where there is no model.</summary>
        private static bool Dress(GameObject seal, Mark mark, float scale) {
            // Both the duel and the bought seal of a mark load the same model, and differ only in
            // the scale passed in.
            var model = props ? props.LoadAsset<GameObject>("FinalValleySeal" + mark + "Model") : null;
            var altar = seal.GetComponentInChildren<MeshFilter>(true);
            // The MeshFilter must be on a child, because its transform is reset below; resetting
            // the root would move the whole seal.
            if (!model || !altar || altar.transform == seal.transform) return false;
            var mesh = altar.transform;
            // With position and rotation zeroed, the model's own origin becomes the point where
            // the seal stands on its card's floor snap.
            mesh.localPosition = Vector3.zero;
            mesh.localRotation = Quaternion.identity;
            mesh.localScale = Vector3.one * scale;
            // ThreeMarks caches by mark, so the duel and bought seals of one mark share the same
            // built mesh.
            altar.sharedMesh = ThreeMarks(model.GetComponent<MeshFilter>().sharedMesh, mark);
            // These materials are the bundle's own assets, so StormLook and the glow value edit
            // them in place, for every seal using them.
            var materials = model.GetComponent<MeshRenderer>().sharedMaterials;
            foreach (var material in materials)
                if (material && material.shader.name == "Quanenia/ValleyStorm") ValleyLook.StormLook(material);
                else if (material && material.HasProperty("_Glow")) material.SetFloat("_Glow", MarkGlow);
            mesh.GetComponent<MeshRenderer>().sharedMaterials = materials;
            var collider = mesh.GetComponent<MeshCollider>();
            // The collider takes the new mesh, so the interaction hitbox matches the figure.
            if (collider) collider.sharedMesh = altar.sharedMesh;
            // The shipped statue's figure shivers like a thing alive; the seal does not.
            var shiver = mesh.GetComponent("RandomizeSplatBias");
            if (shiver) UnityEngine.Object.DestroyImmediate(shiver);
            // The inspect panel's hologram floats above the altar.
            var hologram = mesh.Find("HologramPivot");
            if (hologram) {
                hologram.localPosition = new Vector3(0f, 1.0f, 1.7f);
                hologram.localRotation = Quaternion.Euler(0f, 180f, 0f);
            }
            return true;
        }

        /// <summary>The model with its last sub-mesh (the mark) copied three times about the
        /// vertical axis, 120 degrees apart, each grown by MarkGrow so the marks read from
        /// anywhere round the altar. Cached by mark.</summary>
        private static Mesh ThreeMarks(Mesh source, Mark mark) {
            // A cached mesh that has been destroyed fails the check and is built again.
            if (threeMarks.TryGetValue(mark, out var cached) && cached) return cached;
            // Unreadable mesh data can't be read back, and a mesh with one sub-mesh has no mark to
            // copy. In either case the model's mesh is used as it is.
            if (!source || !source.isReadable || source.subMeshCount < 2) return source;
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uv0 = new List<Vector2>();
            var uv1 = new List<Vector2>();
            var colours = new List<Color32>();
            // Attribute lists are empty when the mesh lacks a channel, so the copy loop extends
            // only the channels the mesh has.
            source.GetVertices(vertices);
            source.GetNormals(normals);
            source.GetUVs(0, uv0);
            source.GetUVs(1, uv1);
            source.GetColors(colours);
            var last = source.subMeshCount - 1;
            var triangles = source.GetTriangles(last);
            // Every vertex index that the mark sub-mesh uses, each listed once.
            var markVertices = triangles.Distinct().ToArray();
            if (markVertices.Length == 0) return source;
            var centre = Vector3.zero;
            foreach (var i in markVertices) centre += vertices[i];
            centre /= markVertices.Length;
            // The horizontal direction from the model's vertical axis out to the mark's centre. A
            // centre on the axis normalizes to zero, so no lift is applied.
            var axis = new Vector3(centre.x, 0f, centre.z).normalized;
            var added = new List<int>();
            // Copy 0 turns by 0 degrees and so stands where the original mark was, grown; copies 1
            // and 2 turn by 120 and 240 degrees. For example, a vertex 0.1 from the mark's centre
            // ends up 0.115 from it before the turn.
            for (var copy = 0; copy < 3; copy++) {
                var turn = Quaternion.Euler(0f, 120f * copy, 0f);
                var map = new Dictionary<int, int>();
                foreach (var i in markVertices) {
                    map[i] = vertices.Count;
                    // Lifted a scrap outward so the copies do not flicker against the surface
                    // behind them.
                    vertices.Add(turn * (centre + axis * 0.01f + (vertices[i] - centre) * MarkGrow));
                    if (normals.Count > 0) normals.Add(turn * normals[i]);
                    if (uv0.Count > 0) uv0.Add(uv0[i]);
                    if (uv1.Count > 0) uv1.Add(uv1[i]);
                    // The copies' colours run deeper than the model's own.
                    if (colours.Count > 0) colours.Add(Deepen(colours[i]));
                }
                // Indices are remapped through map, so each copy's triangles point at its own new
                // vertices. The original mark's triangles are dropped, because the last sub-mesh
                // is replaced by added.
                foreach (var t in triangles) added.Add(map[t]);
            }
            var mesh = new Mesh { name = source.name + "ThreeMarks" };
            // Past 65000 vertices the index format switches to 32-bit, since 16-bit indices stop
            // at 65535.
            if (vertices.Count > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(vertices);
            if (normals.Count > 0) mesh.SetNormals(normals);
            if (uv0.Count > 0) mesh.SetUVs(0, uv0);
            if (uv1.Count > 0) mesh.SetUVs(1, uv1);
            if (colours.Count > 0) mesh.SetColors(colours);
            // Sub-meshes before the mark keep their triangles, which still point at the original
            // vertices at the front of the list.
            mesh.subMeshCount = source.subMeshCount;
            for (var i = 0; i < last; i++) mesh.SetTriangles(source.GetTriangles(i), i);
            mesh.SetTriangles(added, last);
            mesh.RecalculateBounds();
            mesh.RecalculateTangents();
            // This keeps unused-asset unloading from freeing the cached mesh between scenes.
            mesh.hideFlags = HideFlags.DontUnloadUnusedAsset;
            threeMarks[mark] = mesh;
            return mesh;
        }

        /// <summary>
        /// Each channel is pushed away from the brightest one by MarkDeepen. For 200,100,50 the top
        /// is 200, g becomes 200-100*1.6=40, and b becomes 200-240, clamped to 0. The top channel
        /// and alpha stay as they are, so the colour saturates while its peak holds, and white
        /// stays white.
        /// </summary>
        private static Color32 Deepen(Color32 c) {
            var top = Math.Max(c.r, Math.Max(c.g, c.b));
            byte Away(byte v) => (byte)Mathf.Clamp(top - (top - v) * MarkDeepen, 0f, 255f);
            return new Color32(Away(c.r), Away(c.g), Away(c.b), c.a);
        }

        /// <summary>The card's snap to the floor pivots on the model's origin: the mesh is
        /// lifted so its lowest bounding corner rests at the seal's origin.</summary>
        private static void StandOnFoot(GameObject seal) {
            // The eight corners of the mesh's local bounds are taken into the seal's space, so the
            // mesh transform's rotation and scale count. For example, a lowest corner at -0.4
            // lifts the mesh by 0.4.
            var mesh = seal.GetComponentInChildren<MeshFilter>(true);
            if (!mesh || !mesh.sharedMesh || mesh.transform == seal.transform) return;
            var b = mesh.sharedMesh.bounds;
            var low = float.MaxValue;
            for (var i = 0; i < 8; i++) {
                // The bits of i choose min or max per axis: bit 0 for x, bit 1 for y, bit 2 for z.
                var point = new Vector3(i % 2 == 0 ? b.min.x : b.max.x, i / 2 % 2 == 0 ? b.min.y : b.max.y, i / 4 == 0 ? b.min.z : b.max.z);
                low = Mathf.Min(low, seal.transform.InverseTransformPoint(mesh.transform.TransformPoint(point)).y);
            }
            mesh.transform.localPosition += Vector3.up * -low;
        }

        private static void Set(object target, string field, object value) {
            var f = target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (f == null) { Log.Error("PortalSpawner has no field " + field); return; }
            f.SetValue(target, value);
        }

        /// <summary>
        /// Both kinds get the same card: Golem hull on ground nodes, never on nodes flagged
        /// NoShrineSpawn, and occupying its node so no other spawn takes it.
        /// </summary>
        private static InteractableSpawnCard Card(GameObject seal, bool duel) {
            var card = ScriptableObject.CreateInstance<InteractableSpawnCard>();
            card.name = "isc" + seal.name;
            card.prefab = seal;
            card.sendOverNetwork = true;
            card.hullSize = HullClassification.Golem;
            card.nodeGraphType = RoR2.Navigation.MapNodeGroup.GraphType.Ground;
            card.requiredFlags = RoR2.Navigation.NodeFlags.None;
            card.forbiddenFlags = RoR2.Navigation.NodeFlags.NoShrineSpawn;
            card.occupyPosition = true;
            card.orientToFloor = false; card.slightlyRandomizeOrientation = false;
            return card;
        }

        private static void Place(SceneDirector director) {
            // Only the server places a seal, and only in a scene that has a run, scene info and a
            // teleporter.
            if (!NetworkServer.active || !Run.instance || !SceneInfo.instance || !TeleporterInteraction.instance) return;
            // When the expansion def exists, runs without the expansion enabled get no seal.
            // Without the def, every run can get one.
            if (AllavoExpansion.def && !Run.instance.IsExpansionEnabled(AllavoExpansion.def)) return;
            var scene = SceneInfo.instance.sceneDef;
            if (!scene || scene.sceneType != SceneType.Stage || scene.stageOrder < ValleySeal.FirstStage || scene.stageOrder > ValleySeal.LastStage || scene.isFinalStage) return;
            if (sealLoop == Run.instance.loopClearCount) return;
            // The generator depends only on the run seed and the loop, so stages 3 and 4 of one
            // loop draw the same chance roll and starting stage.
            var rng = new Xoroshiro128Plus(Run.instance.seed ^ ((ulong)(Run.instance.loopClearCount + 1) * 0x2545F4914F6CDD1Du));
            // Whether and from which stage a loop lends a seal is by luck: the run's seed
            // mixed with the loop.
            if (rng.nextNormalizedFloat >= ValleyMod.sealChance.Value || scene.stageOrder < rng.RangeInt(ValleySeal.FirstStage, ValleySeal.LastStage + 1)) return;
            // For example, with sealChance at 0.5 a roll of 0.3 passes, and RangeInt(3,5) gives 3
            // or 4; if it gives 4, stage 3 returns early. sealLoop is set only when the spawn
            // succeeds, so a seal that found no room on stage 3 tries again on stage 4 with the
            // same draws.
            if (Spawn(MarkOf(Run.instance.stageClearCount), new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Random }, rng))
                sealLoop = Run.instance.loopClearCount;
        }

        internal static GameObject Spawn(Mark mark, DirectorPlacementRule rule, Xoroshiro128Plus rng, bool duel = false) {
            var card = duel
                ? (mark == Mark.Sun ? duelSunCard : duelMoonCard)
                : (mark == Mark.Sun ? sunCard : moonCard);
            // Null comes back when there is no director or no card was built. TrySpawnObject also
            // returns null when no node fits.
            if (!DirectorCore.instance || !card) return null;
            var spawned = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(card, rule, rng));
            Log.Info(spawned ? (duel ? "the pillar's seal (" : "Seal of Confrontation (") + mark + ") at " + spawned.transform.position : "no room for " + card.name);
            return spawned;
        }

        internal static Color ColourOf(Mark mark) => mark == Mark.Sun ? SunColour : MoonColour;

        // ---------------------------------------------------------------------- dev commands

        private static Mark? Parse(ConCommandArgs args) => args.Count > 0 ? args[0].StartsWith("m") ? Mark.Moon : Mark.Sun : (Mark?)null;

        /// <summary>fv_seal [sun|moon] -- this stage's mark's seal, in front of you.</summary>
        [ConCommand(commandName = "fv_seal", flags = ConVarFlags.ExecuteOnServer, helpText = "Final Valley dev: fv_seal [sun|moon] = a Seal of Confrontation in front of you (the stage's own mark if none)")]
        private static void CCSeal(ConCommandArgs args) {
            var body = args.senderBody;
            if (!Run.instance || !body) return;
            // With no argument, the stage's seed mark is used. Either way it goes into forced, so
            // the valley reached afterwards takes this mark.
            var mark = Parse(args) ?? MarkOf(Run.instance.stageClearCount);
            forced = mark;
            // The aim is flattened to horizontal. An aim straight down leaves a zero vector, whose
            // normalized form puts the site at the body's feet.
            var aim = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            aim.y = 0f;
            // A few steps out along the aim, onto the ground it reaches.
            var site = body.footPosition + aim.normalized * 6f;
            // The ray starts 10 units above the site and reaches 80 down on the world layer. On a
            // miss, the flat point is kept.
            if (Physics.Raycast(site + Vector3.up * 10f, Vector3.down, out var hit, 80f, LayerIndex.world.mask)) site = hit.point;
            // The seal is placed directly at the site. Its generator is seeded from stageRng,
            // which advances stageRng by one draw.
            Spawn(mark, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Direct, position = site },
                new Xoroshiro128Plus(Run.instance.stageRng.nextUlong));
        }

        /// <summary>fv_inspect [off] -- open (or close) the scoreboard as with its key held: looking at
        /// an interactable, its inspect page shows (the vanilla big-image lore panel among them).</summary>
        [ConCommand(commandName = "fv_inspect", flags = ConVarFlags.None, helpText = "Final Valley dev: fv_inspect [off] = the scoreboard opens (or closes) as with its key held: looking at an interactable, its inspect page shows")]
        private static void CCInspect(ConCommandArgs args) {
            // Any first argument other than exactly "off" opens the scoreboard.
            var open = args.Count == 0 || args[0] != "off";
            // Every HUD instance is toggled, and the forced-toggle flag holds the scoreboard in
            // that state as if its key were held.
            foreach (var hud in HUD.readOnlyInstanceList) {
                hud.shouldForceScoreboardToggle = open;
                if (open) hud.ActivateScoreboard(); else hud.DeactivateScoreboard();
            }
        }

        /// <summary>fv_leave -- on to the run's next stage, as through the valley's way out.</summary>
        [ConCommand(commandName = "fv_leave", flags = ConVarFlags.ExecuteOnServer, helpText = "Final Valley dev: fv_leave = on to the run's next stage, as through the valley's way out")]
        private static void CCLeave(ConCommandArgs args) {
            // Nothing happens unless this is the server and a next stage scene has already been
            // chosen.
            if (Run.instance && NetworkServer.active && Run.instance.nextStageScene) Run.instance.AdvanceStage(Run.instance.nextStageScene);
        }

        /// <summary>fv_valley [sun|moon] -- straight into the valley, as through the seal's portal.</summary>
        [ConCommand(commandName = "fv_valley", flags = ConVarFlags.ExecuteOnServer, helpText = "Final Valley dev: fv_valley [sun|moon] = straight to the valley, as through the seal's portal")]
        private static void CCValley(ConCommandArgs args) {
            if (!Run.instance || !NetworkServer.active) return;
            var asked = Parse(args);
            // Without an argument, an earlier forced mark stays. With none set, ValleyMark falls
            // back to the seed.
            forced = asked ?? forced;
            Run.instance.AdvanceStage(ValleyContent.sceneDef);
        }
    }

    /// <summary>The seal in use: it goes unavailable, its portal spawner is told to spawn
    /// the valley's portal, and the shrine effect and a chat message mark it.</summary>
    internal class ValleySealUse : MonoBehaviour {
        public ValleySeal.Mark mark;

        /// <summary>
        /// The listener is added at runtime, so it is unaffected by the persistent listeners that
        /// Seal switches off.
        /// </summary>
        private void Awake() {
            var purchase = GetComponent<PurchaseInteraction>();
            if (purchase) purchase.onPurchase.AddListener(Used);
        }

        private void Used(Interactor activator) {
            // Only the server acts on the purchase; clients return at once.
            if (!NetworkServer.active) return;
            // Making the seal unavailable means it can be bought only once.
            GetComponent<PurchaseInteraction>().SetAvailable(false);
            var spawner = GetComponent<PortalSpawner>();
            // WillSpawn arms this seal's PortalSpawner, since its own chance below zero does not.
            if (spawner) spawner.WillSpawn = true;
            Log.Info("the " + mark + "'s seal is formed: its portal comes with the teleporter's (" + (TeleporterInteraction.instance ? "registered" : "no teleporter!") + ")");
            // The shrine-use effect is tinted with the mark's colour and sent to all clients,
            // since the last argument is true.
            EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ShrineUseEffect"), new EffectData {
                origin = transform.position, rotation = Quaternion.identity, scale = 1f, color = ValleySeal.ColourOf(mark)
            }, true);
            // The broadcast token is chosen by mark, so every player reads which seal was formed.
            Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "QUANENIA_FINALVALLEY_" + (mark == ValleySeal.Mark.Sun ? "SEAL_SUN" : "SEAL_MOON") });
        }
    }
}
