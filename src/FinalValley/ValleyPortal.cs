/*
 * Builds three portal prefabs when the mod loads and places them during a run. Init loads the
 * vanilla goldshores and Celestial portals and the goldshores spawn card. It clones the goldshores
 * portal three times with new destinations and name tokens, and wraps each clone in its own spawn
 * card kept in a static field. ValleyPortalLook hides each clone's vanilla parts except its swirl,
 * builds a stone frame, plinth and mark from generated meshes and the seal models, and recolours
 * the swirl with a generated ramp texture. The exit portal carries both looks, and
 * ValleyPortalHour picks one when that portal starts; Init must run before CCPortal or SpawnExit
 * read the cards.
 */
using System.Collections.Generic;
using System.Linq;
using HG;
using R2API;
using RoR2;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace DravaRio.FinalValley
{
    /// <summary>
    /// The two ways in, the sun portal and the moon portal, both leading to the valley, and the exit
    /// portal that leads on to the run's next stage.
    ///
    /// All three are clones of the vanilla goldshores portal. If they cannot be dressed in the valley's
    /// own look, the moon portal falls back to a tinted clone of the vanilla Celestial portal.
    /// </summary>
    internal static class ValleyPortal
    {
        /// <summary>
        /// Null until Init reaches its end; if any vanilla asset fails to load, Init returns early
        /// and all three cards stay null.
        /// </summary>
        internal static InteractableSpawnCard sunCard;
        internal static InteractableSpawnCard moonCard;
        /// <summary>
        /// SpawnExit checks this and spawns nothing while it is null.
        /// </summary>
        internal static InteractableSpawnCard exitCard;

        internal static void Init()
        {
            // All three portals are cloned from this prefab; the Celestial prefab below is used
            // only if dressing fails.
            var sun = Load<GameObject>(GameAssetPathsBetter.RoR2_Base_PortalGoldshores.PortalGoldshores_prefab);
            var moon = Load<GameObject>(GameAssetPathsBetter.RoR2_Base_PortalMS.PortalMS_prefab);
            var goldshores = Load<InteractableSpawnCard>(GameAssetPathsBetter.RoR2_Base_PortalGoldshores.iscGoldshoresPortal_asset);
            // Unity objects convert to false when missing, so this also catches a failed load that
            // Load logged and returned as null.
            if (!sun || !moon || !goldshores) return;

            // At this point the sun and moon clones differ only in prefab name: both lead to the
            // valley and share the PORTAL tokens, and Dress gives each its own side.
            var sunPortal = Portal(sun, "FinalValleyPortalSun", null, ValleyContent.sceneDef, "PORTAL");
            var moonPortal = Portal(sun, "FinalValleyPortalMoon", null, ValleyContent.sceneDef, "PORTAL");
            // A null destination makes Portal set useRunNextStageScene, so the exit leads wherever
            // the run goes next.
            var exitPortal = Portal(sun, "FinalValleyPortalExit", null, null, "EXIT");
            // The single & makes all three Dress calls run even if an earlier one fails; each
            // returns false only when the seal models are missing, before it touches the portal,
            // so on failure all three keep the vanilla look.
            if (!(ValleyPortalLook.Dress(sunPortal, false) & ValleyPortalLook.Dress(moonPortal, true)
                & ValleyPortalLook.Dress(exitPortal, null)))
            {
                Log.Warning("the portals keep the game's look (no statuette to dress them with)");
                // Only the moon portal is replaced, by a tinted Celestial clone, so it still looks
                // different from the sun portal; the sun and exit portals stay undressed
                // goldshores clones.
                moonPortal = Portal(moon, "FinalValleyPortalMoonCelestial", MoonTint, ValleyContent.sceneDef, "PORTAL");
            }

            // Each card copies the goldshores card's settings and takes the new prefab in place of
            // the old one.
            sunCard = Card(goldshores, sunPortal);
            moonCard = Card(goldshores, moonPortal);
            exitCard = Card(goldshores, exitPortal);
        }

        private static T Load<T>(string address) where T : UnityEngine.Object
        {
            // WaitForCompletion blocks until loading ends, so Init continues with the asset in
            // memory; a failed address yields null, which the next line logs.
            var asset = Addressables.LoadAssetAsync<T>(address).WaitForCompletion();
            if (!asset) Log.Error("no " + typeof(T).Name + " at " + address);
            return asset;
        }

        private static GameObject Portal(GameObject vanilla, string name, Color? tint,
            SceneDef destination, string token)
        {
            // PrefabAPI makes a separate prefab under the given name, so the edits below change
            // only the clone.
            var portal = PrefabAPI.InstantiateClone(vanilla, name);
            var exitController = portal.GetComponent<SceneExitController>();
            exitController.destinationScene = destination;
            // The controller gets one of two routes: the given scene, or the run's next stage when
            // no scene is given.
            exitController.useRunNextStageScene = destination == null;
            portal.GetComponent<GenericDisplayNameProvider>().displayToken =
                "QUANENIA_FINALVALLEY_" + token + "_NAME";
            portal.GetComponent<GenericInteraction>().contextToken =
                "QUANENIA_FINALVALLEY_" + token + "_CONTEXT";
            // Only the Celestial fallback passes a tint.
            if (tint.HasValue) Tint(portal, tint.Value);
            return portal;
        }

        /// <summary>The tint of the fallback moon portal.</summary>
        private static readonly Color MoonTint = new Color(0.72f, 0.42f, 1f);

        /// <summary>
        /// Multiplies the vanilla tint colour instead of replacing it, so the portal keeps its
        /// pattern of light and dark while its hue shifts; lights take the tint outright.
        /// </summary>
        private static void Tint(GameObject portal, Color tint)
        {
            foreach (var renderer in portal.GetComponentsInChildren<Renderer>(true))
            {
                // Unity's sharedMaterials getter returns a copy of the array, so the edits take
                // effect only when the array is assigned back below.
                var materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (!materials[i] || !materials[i].HasProperty("_TintColor")) continue;
                    // Each changed material is a new copy, so the material the vanilla prefab uses
                    // is not modified.
                    var copy = new Material(materials[i]) { name = materials[i].name + "Valley" };
                    // The product is per channel, so a white tint colour of (1, 1, 1) becomes
                    // (0.72, 0.42, 1).
                    copy.SetColor("_TintColor", copy.GetColor("_TintColor") * tint);
                    materials[i] = copy;
                }
                renderer.sharedMaterials = materials;
            }
            foreach (var light in portal.GetComponentsInChildren<Light>(true)) light.color = tint;
        }

        private static InteractableSpawnCard Card(InteractableSpawnCard template, GameObject prefab)
        {
            // Instantiate copies all of the template's settings; only the name changes, for
            // example to iscFinalValleyPortalSun, and so does the prefab.
            var card = Object.Instantiate(template);
            card.name = "isc" + prefab.name;
            card.prefab = prefab;
            return card;
        }

        /// <summary>fv_portal [sun|moon]: drop the seal's portal in front of you as the teleporter does.</summary>
        [ConCommand(commandName = "fv_portal", flags = ConVarFlags.ExecuteOnServer,
            helpText = "Final Valley dev: fv_portal [sun|moon] = the seal's portal to the valley in front of you, as the teleporter opens it")]
        private static void CCPortal(ConCommandArgs args)
        {
            // Runs on the server. Any first argument that starts with m, such as moon, picks the
            // moon portal; no argument or any other argument picks the sun.
            var body = args.senderBody;
            if (!body || !DirectorCore.instance || !Run.instance) return;
            bool moon = args.Count > 0 && args[0].StartsWith("m");
            // ValleySeal.forced is set to the chosen mark before the portal spawns.
            ValleySeal.forced = moon ? ValleySeal.Mark.Moon : ValleySeal.Mark.Sun;
            Vector3 aim = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            // Flattening the aim keeps the target eight units ahead horizontally even when the
            // player looks up or down. Looking straight up or down leaves a zero vector, which
            // normalized keeps at zero, so the target lands at the player's feet.
            aim.y = 0f;
            Vector3 target = body.footPosition + aim.normalized * 8f;
            // The ray starts 10 units above the target and reaches 80 down, so it finds world
            // ground from 10 above to 70 below foot height; with no hit the target stays where it
            // was computed.
            if (Physics.Raycast(target + Vector3.up * 10f, Vector3.down,
                out RaycastHit ground, 80f, LayerIndex.world.mask)) target = ground.point;
            // Direct placement puts the portal exactly at target; the new generator is seeded with
            // one value drawn from the stage's generator.
            var spawned = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(
                moon ? moonCard : sunCard, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Direct, position = target },
                new Xoroshiro128Plus(Run.instance.stageRng.nextUlong)));
            Debug.Log("[FinalValley] " + (spawned ? "portal to the valley at " + target : "no portal could be placed"));
        }

        /// <summary>The way out to the next stage. Null if none could be placed.</summary>
        internal static GameObject SpawnExit(Vector3 at)
        {
            // This is also null when Init never built the card or when no run or director is
            // active.
            if (!exitCard || !DirectorCore.instance || !Run.instance) return null;
            var spawned = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(exitCard,
                new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Direct, position = at },
                Run.instance.stageRng));
            // The next stage's name appears only in the log; the exit's destination comes from its
            // controller, which has useRunNextStageScene set.
            Log.Info(spawned ? "way out at " + at + ", on to " + (Run.instance.nextStageScene
                ? Run.instance.nextStageScene.cachedName : "?") : "no way out could be placed at " + at);
            return spawned;
        }
    }

    /// <summary>
    /// The valley's look for a portal: the vanilla swirl recoloured per seal, with a frame, a plinth
    /// and a mark above it built from the seal models in the props bundle.
    /// </summary>
    internal static class ValleyPortalLook
    {
        /// <summary>
        /// Dress uses these for single-seal portals and ValleyPortalHour uses them for the exit, so
        /// lights match on all three.
        /// </summary>
        internal static readonly Color SunLight = new Color(1f, 0.62f, 0.25f);
        internal static readonly Color MoonLight = new Color(0.62f, 0.45f, 1f);

        /// <summary>
        /// Look names each look's root object with these, and ValleyPortalHour finds the looks by
        /// the same names.
        /// </summary>
        internal const string SunName = "ValleyLookSun";
        internal const string MoonName = "ValleyLookMoon";

        /// <summary>
        /// One ramp for each side, built on first use and shared by every material recoloured for
        /// that side.
        /// </summary>
        private static Texture2D sunRamp;
        private static Texture2D moonRamp;

        private static Texture2D Ramp(bool moon)
        {
            var cached = moon ? moonRamp : sunRamp;
            if (cached) return cached;
            // Colour stops from transparent up to the bright flame tip, blended evenly across the ramp.
            var stops = moon
                ? new[] { new Color(0, 0, 0, 0), new Color(0.12f, 0.04f, 0.32f, 0.50f),
                          new Color(0.46f, 0.24f, 0.92f, 0.85f), new Color(0.78f, 0.64f, 1f, 1f),
                          new Color(0.96f, 0.96f, 1f, 1f) }
                : new[] { new Color(0, 0, 0, 0), new Color(0.50f, 0.06f, 0.02f, 0.50f),
                          new Color(1f, 0.45f, 0.10f, 0.85f), new Color(1f, 0.80f, 0.35f, 1f),
                          new Color(1f, 0.97f, 0.86f, 1f) };
            cached = new Texture2D(256, 4, TextureFormat.RGBA32, false)
            {
                name = moon ? "texValleyPortalRampMoon" : "texValleyPortalRampSun",
                wrapMode = TextureWrapMode.Clamp,
            };
            for (int x = 0; x < 256; x++)
            {
                // Maps x onto the four gaps between the five stops, for example x = 128 gives
                // 2.008, which blends stop 2 about 0.8% toward stop 3.
                float position = x / 255f * (stops.Length - 1);
                // At x = 255, position is 4; the Min keeps lower at 3 so the blend is fully stop 4
                // and never reads past the array.
                int lower = Mathf.Min(stops.Length - 2, Mathf.FloorToInt(position));
                var colour = Color.Lerp(stops[lower], stops[lower + 1], position - lower);
                for (int y = 0; y < 4; y++) cached.SetPixel(x, y, colour);
            }
            // Apply uploads the pixels without mipmaps and drops the readable CPU copy, so the
            // ramp cannot be edited after this.
            cached.Apply(false, true);
            if (moon) moonRamp = cached; else sunRamp = cached;
            return cached;
        }

        /// <summary>
        /// The renderers of a vanilla portal whose material carries a remap texture: the ones that
        /// stay visible and get recoloured.
        /// </summary>
        internal static List<Renderer> Swirls(GameObject portal)
        {
            // Only the first material of each renderer is checked for _RemapTex; Dress keeps these
            // renderers visible and Recolour changes their materials.
            return portal.GetComponentsInChildren<Renderer>(true)
                .Where(r => r.sharedMaterial && r.sharedMaterial.HasProperty("_RemapTex")).ToList();
        }

        /// <summary>
        /// Dresses the portal: hides everything but the swirl, builds the sun look, the moon look or
        /// (with moon null) both, recolours the swirl and lights for a given seal or leaves that to
        /// <see cref="ValleyPortalHour"/>, and points the highlight at the first look's frame.
        /// False if the seal models are missing.
        /// </summary>
        internal static bool Dress(GameObject portal, bool? moon)
        {
            // Both seal models must load from the props bundle, otherwise the portal is left
            // unchanged and Init falls back.
            var assets = ValleyContent.Props;
            var sunModel = assets ? assets.LoadAsset<GameObject>("FinalValleySealSunModel") : null;
            var moonModel = assets ? assets.LoadAsset<GameObject>("FinalValleySealMoonModel") : null;
            if (!sunModel || !moonModel) return false;

            var swirls = Swirls(portal);
            // Every other renderer, inactive children included, is disabled rather than removed.
            foreach (var renderer in portal.GetComponentsInChildren<Renderer>(true))
                if (!swirls.Contains(renderer)) renderer.enabled = false;
            // The frame is sized on the swirl's edge where there is one, else on the whole swirl.
            var edge = swirls.Where(r => r.sharedMaterial.name.Contains("Edge")).ToList();
            // Extent skips renderers without a mesh and falls back to a default size when none
            // remain.
            var bounds = Extent(portal.transform, edge.Count > 0 ? edge : swirls);
            var looks = new List<GameObject>();
            // With moon null, both looks are built, sun first and then moon; otherwise only the
            // given side is built.
            foreach (var mark in moon == null ? new[] { false, true } : new[] { (bool)moon })
                looks.Add(Look(portal.transform, bounds, mark ? moonModel : sunModel, mark));
            if (moon != null)
            {
                // A single-seal portal is coloured now; the two-look exit is coloured later by
                // ValleyPortalHour, once the valley's time is known.
                Recolour(swirls, (bool)moon);
                foreach (var light in portal.GetComponentsInChildren<Light>(true))
                    light.color = moon == true ? MoonLight : SunLight;
            }
            else portal.AddComponent<ValleyPortalHour>();
            // For the exit, looks[0] is the sun look; ValleyPortalHour later points the highlight
            // at whichever frame it shows.
            var highlight = portal.GetComponentInChildren<RoR2.Highlight>(true);
            var frame = looks[0].transform.Find("Frame");
            if (highlight && frame) highlight.targetRenderer = frame.GetComponent<Renderer>();
            return true;
        }

        /// <summary>The bounds of the given renderers' meshes in the root's space, or a default size if none.</summary>
        private static Bounds Extent(Transform root, List<Renderer> renderers)
        {
            // Takes the eight corners of each mesh's local box through world space into root's
            // space, so child offsets and rotations count. Scaling by root.localScale afterwards
            // gives lengths along root's axes without root's own scale, the same space Look's
            // children use.
            bool any = false; Bounds bounds = default;
            foreach (var renderer in renderers)
            {
                var filter = renderer.GetComponent<MeshFilter>();
                if (!filter || !filter.sharedMesh) continue;
                var m = filter.sharedMesh.bounds;
                for (int i = 0; i < 8; i++)
                {
                    // Bits of i pick each axis: bit 0 for x, bit 1 for y and bit 2 for z; for
                    // example, i = 5 gives max x, min y and max z.
                    var corner = new Vector3(i % 2 == 0 ? m.min.x : m.max.x, i / 2 % 2 == 0 ? m.min.y : m.max.y,
                        i / 4 == 0 ? m.min.z : m.max.z);
                    var local = Vector3.Scale(root.InverseTransformPoint(renderer.transform.TransformPoint(corner)), root.localScale);
                    // The first corner seeds a zero-size box, so the result is not stretched to
                    // include root's origin.
                    if (!any) bounds = new Bounds(local, Vector3.zero); else bounds.Encapsulate(local);
                    any = true;
                }
            }
            // The fallback box is 7 wide, 12.5 high and 1.5 deep, centred 5.7 above root.
            return any ? bounds : new Bounds(new Vector3(0, 5.7f, 0), new Vector3(7f, 12.5f, 1.5f));
        }

        /// <summary>Gives the swirl materials the seal's remap ramp and a white tint.</summary>
        internal static void Recolour(List<Renderer> swirls, bool moon)
        {
            // Each call makes new material copies, but all copies for one side share that side's
            // cached ramp.
            foreach (var renderer in swirls)
            {
                if (!renderer) continue;
                var materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (!materials[i] || !materials[i].HasProperty("_RemapTex")) continue;
                    var copy = new Material(materials[i]) { name = materials[i].name + (moon ? "ValleyMoon" : "ValleySun") };
                    copy.SetTexture("_RemapTex", Ramp(moon));
                    if (copy.HasProperty("_TintColor")) copy.SetColor("_TintColor", Color.white);
                    materials[i] = copy;
                }
                renderer.sharedMaterials = materials;
            }
        }

        /// <summary>
        /// One seal's look: a frame around the swirl and a plinth below it in the seal model's stone
        /// (its third material), and the mark (its fourth submesh) above the frame on both faces.
        /// </summary>
        private static GameObject Look(Transform root, Bounds swirl, GameObject seal, bool moon)
        {
            // The look is parented without keeping its world position, and its scale is the
            // inverse of root's, so its children use the units Extent measured; the 0.01 floor
            // avoids dividing by zero.
            var look = new GameObject(moon ? MoonName : SunName);
            look.transform.SetParent(root, false);
            var scale = root.localScale;
            look.transform.localScale = new Vector3(1f / Mathf.Max(0.01f, scale.x),
                1f / Mathf.Max(0.01f, scale.y), 1f / Mathf.Max(0.01f, scale.z));

            var from = seal.GetComponent<MeshRenderer>();
            var src = seal.GetComponent<MeshFilter>();
            var materials = from ? from.sharedMaterials : new Material[0];
            // The seal model's material at index 2 is used for the stone; if the model has fewer
            // materials, the frame and plinth get a null material.
            var stone = materials.Length > 2 && materials[2] ? new Material(materials[2]) : null;
            if (stone) stone.name = "matValleyPortalStone";
            // A white shadow texture keeps the stone from darkening.
            if (stone && stone.HasProperty("_ShadowTex")) stone.SetTexture("_ShadowTex", Texture2D.whiteTexture);
            // The vertex colour comes from submesh 2, the part of the seal drawn with that same
            // stone material.
            var shade = Shade(src ? src.sharedMesh : null, 2);

            // Both radii are at least 1.2, and the tube is 5.5% of the half-height, kept between
            // 0.3 and 0.65; for example, ry = 6.25 gives 0.344.
            float rx = Mathf.Max(1.2f, swirl.extents.x), ry = Mathf.Max(1.2f, swirl.extents.y);
            float thickness = Mathf.Clamp(0.055f * ry, 0.3f, 0.65f);
            var frame = new GameObject("Frame");
            frame.transform.SetParent(look.transform, false);
            frame.transform.localPosition = new Vector3(swirl.center.x, swirl.center.y, swirl.center.z);
            // The ring's radii grow by 0.35 of the tube so the tube sits just outside the swirl's
            // edge.
            frame.AddComponent<MeshFilter>().sharedMesh = Ring(rx + thickness * 0.35f, ry + thickness * 0.35f, thickness, shade);
            frame.AddComponent<MeshRenderer>().sharedMaterial = stone;

            // Continuing the example with centre y 5.7, bottom = 5.7 - 6.25 - 0.344 = -0.894 and
            // height = max(0.45, -0.894 + 0.481) = 0.45.
            float bottom = swirl.center.y - ry - thickness;
            float height = Mathf.Max(0.45f, bottom + thickness * 1.4f);
            var plinth = new GameObject("Plinth");
            plinth.transform.SetParent(look.transform, false);
            // The base goes 0.2 below the lower of root and bottom, here at -1.094; the size
            // below, 0.45 + 0.894 + 0.2 = 1.544, puts the plinth's top at height.
            plinth.transform.localPosition = new Vector3(swirl.center.x, Mathf.Min(0f, bottom) - 0.2f, swirl.center.z);
            // The plinth is 2.3 times the horizontal radius wide, and its depth is the swirl's
            // depth plus 0.8, but at least 1.6.
            plinth.AddComponent<MeshFilter>().sharedMesh = Plinth(new Vector3(rx * 2.3f, height - Mathf.Min(0f, bottom) + 0.2f,
                Mathf.Max(1.6f, swirl.size.z + 0.8f)), shade);
            plinth.AddComponent<MeshRenderer>().sharedMaterial = stone;

            // The mark sits above the frame, once facing front and once facing back.
            var square = src ? Submesh(src.sharedMesh, 3) : null;
            if (square && materials.Length > 3)
            {
                // The mark's scale is 0.6 of the half-height, kept between 2 and 3.4.
                float apex = Mathf.Clamp(ry * 0.6f, 2f, 3.4f);
                // Because Submesh centres the mark, adding its scaled half-height puts its lower
                // edge at ry plus the tube above the centre, minus 0.1, which overlaps the ring.
                float y = swirl.center.y + ry + thickness + square.bounds.extents.y * apex - 0.1f;
                foreach (float side in new[] { 0f, 180f })
                {
                    var mark = new GameObject(side == 0 ? "MarkFront" : "MarkBack");
                    mark.transform.SetParent(look.transform, false);
                    mark.transform.localRotation = Quaternion.Euler(0f, side, 0f);
                    // Each copy is pushed 0.35 of the tube along its own forward, so the front and
                    // back copies sit back to back on the two faces.
                    mark.transform.localPosition = new Vector3(swirl.center.x, y, swirl.center.z)
                        + mark.transform.localRotation * Vector3.forward * thickness * 0.35f;
                    mark.transform.localScale = Vector3.one * apex;
                    mark.AddComponent<MeshFilter>().sharedMesh = square;
                    mark.AddComponent<MeshRenderer>().sharedMaterial = materials[3];
                }
            }
            return look;
        }

        /// <summary>
        /// The average vertex colour of a submesh, or a stone grey if the mesh cannot be read.
        /// </summary>
        private static Color32 Shade(Mesh mesh, int submesh)
        {
            // The average runs over triangle indices, so a vertex counts once for each triangle
            // that uses it. Sums are kept in long for large meshes, and each average still fits in
            // a byte.
            var fallback = new Color32(170, 166, 160, 255);
            // A mesh not marked readable cannot be read on the CPU, so it also gets the grey.
            if (!mesh || !mesh.isReadable || submesh >= mesh.subMeshCount) return fallback;
            var colours = mesh.colors32;
            var triangles = mesh.GetTriangles(submesh);
            if (colours.Length == 0 || triangles.Length == 0) return fallback;
            long r = 0, g = 0, b = 0;
            foreach (var i in triangles) { r += colours[i].r; g += colours[i].g; b += colours[i].b; }
            return new Color32((byte)(r / triangles.Length), (byte)(g / triangles.Length),
                (byte)(b / triangles.Length), 255);
        }

        /// <summary>One submesh of the mesh by index, copied into a mesh of its own and centred.</summary>
        private static Mesh Submesh(Mesh mesh, int submesh)
        {
            // An unreadable mesh or a missing submesh gives null, and Look then builds no mark.
            if (!mesh || !mesh.isReadable || submesh >= mesh.subMeshCount) return null;
            var triangles = mesh.GetTriangles(submesh);
            var source = mesh.vertices;
            var sourceNormals = mesh.normals;
            var sourceUv = mesh.uv;
            var sourceUv2 = mesh.uv2;
            var sourceColours = mesh.colors32;
            // map gives each old vertex index a new one, so each vertex is copied once and
            // triangles that share it still share it; for example, triangles 7, 9, 7 become 0, 1,
            // 0.
            var map = new Dictionary<int, int>();
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uv = new List<Vector2>();
            var uv2 = new List<Vector2>();
            var colours = new List<Color32>();
            var indices = new int[triangles.Length];
            for (int i = 0; i < triangles.Length; i++)
            {
                int v = triangles[i];
                if (!map.TryGetValue(v, out int copy))
                {
                    copy = vertices.Count;
                    map[v] = copy;
                    vertices.Add(source[v]);
                    // Where an attribute array is missing, each vertex gets a default: a forward
                    // normal, zero UVs or white.
                    normals.Add(sourceNormals.Length > v ? sourceNormals[v] : Vector3.forward);
                    uv.Add(sourceUv.Length > v ? sourceUv[v] : Vector2.zero);
                    uv2.Add(sourceUv2.Length > v ? sourceUv2[v] : Vector2.zero);
                    colours.Add(sourceColours.Length > v ? sourceColours[v] : new Color32(255, 255, 255, 255));
                }
                indices[i] = copy;
            }
            if (vertices.Count == 0) return null;
            var bounds = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) bounds.Encapsulate(v);
            // Centring puts the middle of the submesh's box at its origin, which Look relies on
            // when it places the mark.
            for (int i = 0; i < vertices.Count; i++) vertices[i] -= bounds.center;

            var result = new Mesh { name = mesh.name + "Mark" };
            result.SetVertices(vertices);
            result.SetNormals(normals);
            result.SetUVs(0, uv);
            result.SetUVs(1, uv2);
            result.SetColors(colours);
            result.SetTriangles(indices, 0);
            result.RecalculateBounds();
            return result;
        }

        /// <summary>A tube of the given radius around an ellipse with half-axes a and b.</summary>
        private static Mesh Ring(float a, float b, float tube, Color32 shade)
        {
            // Uses 96 steps around the ellipse and 16 around the tube. The loops run to ring and
            // cap inclusive, so the seam rows and columns are duplicated and the UVs run from
            // start to end without jumping back.
            const int ring = 96, cap = 16;
            var positions = new List<Vector3>();
            var normals = new List<Vector3>();
            var uv = new List<Vector2>();
            var triangles = new List<int>();
            float across = 0f;
            var previous = new Vector3(a, 0f, 0f);
            for (int i = 0; i <= ring; i++)
            {
                float angle = Mathf.PI * 2f * i / ring;
                var line = new Vector3(a * Mathf.Cos(angle), b * Mathf.Sin(angle), 0f);
                // across accumulates the arc length, so u advances 0.5 per unit of length whatever
                // the ellipse's proportions.
                across += (line - previous).magnitude;
                previous = line;
                // For the point (a cos t, b sin t), the direction (b cos t, a sin t) is
                // perpendicular to the tangent, so it points straight out from the curve.
                var outward = new Vector3(b * Mathf.Cos(angle), a * Mathf.Sin(angle), 0f).normalized;
                for (int j = 0; j <= cap; j++)
                {
                    float around = Mathf.PI * 2f * j / cap;
                    // Each tube vertex circles the centre line in the plane formed by the outward
                    // direction and the z axis.
                    var normal = outward * Mathf.Cos(around) + Vector3.forward * Mathf.Sin(around);
                    positions.Add(line + normal * tube);
                    normals.Add(normal);
                    uv.Add(new Vector2(across / 2f, j / (float)cap));
                }
            }
            for (int i = 0; i < ring; i++)
            {
                for (int j = 0; j < cap; j++)
                {
                    // Vertex (i, j) sits at index i*17 + j; for example, i = 0 and j = 0 give the
                    // triangles 0, 17, 1 and 1, 17, 18.
                    int a1 = i * (cap + 1) + j, a2 = (i + 1) * (cap + 1) + j;
                    triangles.AddRange(new[] { a1, a2, a1 + 1, a1 + 1, a2, a2 + 1 });
                }
            }
            return Finish("FinalValleyPortalRing", positions, normals, uv, triangles, shade);
        }

        /// <summary>A box standing on its base, each face mapped flat on its own axes.</summary>
        private static Mesh Plinth(Vector3 size, Color32 shade)
        {
            var positions = new List<Vector3>();
            var normals = new List<Vector3>();
            var uv = new List<Vector2>();
            var triangles = new List<int>();
            var half = size * 0.5f;
            // Raising the centre by half the height makes the box span y = 0 to size.y, so it
            // stands on its origin.
            var centre = new Vector3(0f, half.y, 0f);

            foreach (var direction in new[] { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back })
            {
                // Up and down use right as the in-face axis, because crossing a direction with
                // itself gives zero; the other faces use up.
                var along = Mathf.Abs(direction.y) > 0.5f ? Vector3.right : Vector3.up;
                var across = Vector3.Cross(direction, along);
                int start = positions.Count;
                for (int corner = 0; corner < 4; corner++)
                {
                    // The corners run (-1,-1), (1,-1), (1,1), (-1,1) in along and across, tracing
                    // the face's edge so the two triangles split it.
                    float u = corner == 0 || corner == 3 ? -1f : 1f;
                    float w = corner < 2 ? -1f : 1f;
                    var point = centre + Vector3.Scale(direction + along * u + across * w, half);
                    positions.Add(point);
                    normals.Add(direction);
                    // Each face is mapped flat on its own two axes, with one texture repeat every
                    // 2 units.
                    uv.Add(new Vector2(Vector3.Dot(point, along) / 2f, Vector3.Dot(point, across) / 2f));
                }
                var face = new[] { start, start + 1, start + 2, start, start + 2, start + 3 };
                // Face outward, wherever each axis sits.
                if (Vector3.Dot(Vector3.Cross(positions[face[1]] - positions[face[0]],
                    positions[face[2]] - positions[face[0]]), direction) < 0f)
                    face = new[] { start, start + 2, start + 1, start, start + 3, start + 2 };
                triangles.AddRange(face);
            }
            return Finish("FinalValleyPortalPlinth", positions, normals, uv, triangles, shade);
        }

        /// <summary>Builds the mesh, with a fixed second UV set and every vertex in the one shade.</summary>
        private static Mesh Finish(string name, List<Vector3> positions, List<Vector3> normals,
            List<Vector2> uv, List<int> triangles, Color32 shade)
        {
            var mesh = new Mesh { name = name };
            mesh.SetVertices(positions);
            mesh.SetNormals(normals);
            mesh.SetUVs(0, uv);
            // Every vertex gets the same second UV, (0.5, 0.5), and the same colour, so the whole
            // mesh carries one flat shade.
            mesh.SetUVs(1, positions.Select(v => new Vector2(0.5f, 0.5f)).ToList());
            mesh.SetColors(positions.Select(v => shade).ToList());
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
            // Tangents are computed from the normals and first UVs, so this step must come after
            // they are set.
            mesh.RecalculateTangents();
            return mesh;
        }
    }

    /// <summary>
    /// On the exit portal, which carries both looks: shows the sun or the moon look by the valley's
    /// time of day, recolours the swirl and lights to match, and points the highlight at its frame.
    /// </summary>
    internal class ValleyPortalHour : MonoBehaviour
    {
        /// <summary>
        /// The component acts only here, so the look matches the valley's time when the exit portal
        /// starts.
        /// </summary>
        void Start()
        {
            bool moon = ValleyLook.Night;
            var sun = transform.Find(ValleyPortalLook.SunName);
            var night = transform.Find(ValleyPortalLook.MoonName);
            if (sun) sun.gameObject.SetActive(!moon);
            if (night) night.gameObject.SetActive(moon);
            // Dress left the two-look exit's swirl uncoloured, so it is coloured here for the
            // chosen side.
            ValleyPortalLook.Recolour(ValleyPortalLook.Swirls(gameObject), moon);
            foreach (var light in GetComponentsInChildren<Light>(true))
                light.color = moon ? ValleyPortalLook.MoonLight : ValleyPortalLook.SunLight;
            // The highlight is moved to the frame of the look being shown, replacing the sun frame
            // that Dress chose.
            var shown = moon ? night : sun;
            var face = shown ? shown.Find("Frame") : null;
            var highlight = GetComponentInChildren<RoR2.Highlight>(true);
            if (highlight && face) highlight.targetRenderer = face.GetComponent<Renderer>();
        }
    }
}
