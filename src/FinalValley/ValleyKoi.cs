/*
 * builds koi and their surroundings from code alone: one shared material copied from an
 * asset-bundle model, and body, tail, basin, water and mark meshes made from vertex lists on first
 * use. Make places a swimming koi under a route's holder, with a stone basin on land. Escort makes
 * a still one for carrying a rider, and MarkWays rings the water ways. Init and SpawnSpots create
 * and place the networked touch spots. Material and meshes are static and shared, so one glow
 * change in FollowHour reaches every koi.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio.FinalValley
{
    /// <summary>
    /// koi.
    ///
    /// they swim in a valley's water, or in a stone basin on land, leap along
    /// a route from one end to the other and go back in - so a player can see
    /// where to go.
    ///
    /// no scripted animations. a koi just swims round and round, wags its
    /// tail, and on water a ring spreads out like a stone dropped in.
    /// </summary>
    internal static class ValleyKoi
    {
        /// <summary>
        /// body length scale: Make multiplies it by the koi's size, so a water koi is scaled 1.7
        /// and a land koi 0.7 × 1.7 = 1.19.
        /// </summary>
        internal const float Length = 1.7f;
        internal const float Near = 30f;
        internal const float LeapEvery = 5f;
        internal const float FlightSize = 2.2f;
        /// <summary>
        /// height of the basin's water disc above the route point; a land koi is raised by the same
        /// amount so it circles on that surface.
        /// </summary>
        const float BasinLevel = 0.5f;
        const float BasinWaterRadius = 1.75f;
        /// <summary>
        /// outer radius of the water ring; KoiBody also uses it to stretch the noise that places
        /// rust spots along the body.
        /// </summary>
        internal const float MarkRadius = 5.5f;

        static GameObject spotPrefab;
        static UnityEngine.Material koiMaterial;
        static Mesh koiBody, koiTail, basin, basinWater;
        /// <summary>
        /// the hour the glow was last set for, so FollowHour only touches the material when the
        /// hour changes.
        /// </summary>
        static bool night;

        static readonly Color32 white = new Color32(226, 220, 205, 255);
        static readonly Color32 rust = new Color32(164, 84, 48, 255);
        static readonly Color32 belly = new Color32(190, 186, 172, 255);
        #region spot
        /// <summary>
        /// the networked spot prefab, with a trigger a player can touch.
        /// </summary>
        internal static void Init()
        {
            // the temporary object only carries the NetworkIdentity into the networked clone and
            // is destroyed at once; the spot component and trigger go on the clone, so everything
            // spawned from it has them.
            GameObject made = new GameObject("FinalValleyKoiSpot");
            made.AddComponent<NetworkIdentity>();
            spotPrefab = R2API.PrefabAPI.InstantiateClone(made, "FinalValleyKoiSpot", true);
            Object.Destroy(made);

            spotPrefab.AddComponent<ValleyKoiSpot>();
            // the trigger sits on the pickups layer one unit up with radius 4.5, and its
            // EntityLocator points at the prefab root, where the IInteractable spot component
            // lives.
            GameObject touch = new GameObject("Touch") { layer = LayerIndex.pickups.intVal };
            touch.transform.SetParent(spotPrefab.transform, false);
            touch.transform.localPosition = Vector3.up;
            SphereCollider sphere = touch.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = 4.5f;
            touch.AddComponent<EntityLocator>().entity = spotPrefab;
        }

        /// <summary>
        /// on the server only: one spot for every route, on the ground where
        /// the route starts.
        /// </summary>
        internal static void SpawnSpots()
        {
            // does nothing on clients or before Init has made the prefab.
            if (!NetworkServer.active || !spotPrefab)                                       return;
            foreach (ValleyRoutes.Route route in ValleyRoutes.routes)
                NetworkServer.Spawn(Object.Instantiate(spotPrefab, ValleyRoutes.Ground(route.at), Quaternion.identity));
        }
        #endregion

        #region koi
        /// <summary>
        /// one koi, in `holder`. on land a basin is made first, so the koi has
        /// somewhere to swim.
        /// </summary>
        internal static void Make(Transform holder, ValleyRoutes.Route route, AllavoLeap way)
        {
            // builds the shared material and meshes on the first call.
            Materials();
            // land koi are smaller and circle at radius 1.05, inside the basin's water edge at
            // 1.75 and raised by BasinLevel; water koi circle at radius 2 around the route point
            // itself.
            float size = route.water ? 1f : 0.7f;
            float up = 0f;
            if (!route.water)
            {
                Part(holder, "Basin", basin, koiMaterial, route.at);
                Part(holder, "BasinWater", basinWater, koiMaterial, route.at);
                up = BasinLevel;
            }

            GameObject koi = Part(holder, "Koi", koiBody, koiMaterial, route.at + Vector3.up * up);
            // Part puts the tail at the koi in world space, then its local position moves it 0.3
            // back, onto the body's tail end at z -0.32.
            GameObject tail = Part(koi.transform, "Tail", koiTail, koiMaterial, koi.transform.position);
            tail.transform.localPosition = Vector3.back * 0.3f;

            ValleyKoiSwim swim = koi.AddComponent<ValleyKoiSwim>();
            // the loop centre is the raised position, so a land koi keeps circling at basin water
            // height; lands is where its leap splashes down.
            swim.middle = koi.transform.position;
            swim.radius = route.water ? 2f : 1.05f;
            swim.size = size * Length;
            swim.water = route.water;
            swim.tail = tail.transform;
            swim.way = way;
            swim.lands = route.to;
        }

        /// <summary>
        /// a ring round every way whose koi swims in water, drawn with the
        /// ripples' water material.
        /// </summary>
        internal static void MarkWays(ValleyRipples ripples)
        {
            // with no ripples or no water material, no marks are made.
            if (!ripples || !ripples.Water)                       return;
            Mesh mesh = MarkMesh();
            // one mesh is built per call and shared by all its marks; only ways whose koi swims in
            // water get one, laid 0.06 above the way, while the mark's ripples start at the way's
            // own position.
            foreach (Transform way in ripples.transform.parent.Find("Ways"))
                if (way.GetComponentInChildren<ValleyKoiSwim>() is ValleyKoiSwim koi && koi.water)
                    Part(way, "Mark", mesh, ripples.Water, way.position + Vector3.up * 0.06f).AddComponent<ValleyKoiMark>().middle = way.position;
        }

        /// <summary>
        /// a koi that does not swim on its own, for carrying a rider.
        /// </summary>
        internal static Transform Escort(Transform parent, Vector3 at, float size)
        {
            Materials();
            GameObject koi = Part(parent, "EscortKoi", koiBody, koiMaterial, at);
            // the size goes on the koi itself, and the tail's scale of one then inherits it.
            koi.transform.localScale = Vector3.one * size;
            GameObject tail = Part(koi.transform, "Tail", koiTail, koiMaterial, at);
            tail.transform.localPosition = Vector3.back * 0.3f;
            tail.transform.localScale = Vector3.one;
            return koi.transform;
        }

        /// <summary>
        /// one piece of a koi or a basin, casting no shadow.
        /// </summary>
        internal static GameObject Part(Transform parent, string name, Mesh mesh, UnityEngine.Material material, Vector3 at)
        {
            GameObject go = new GameObject(name);
            // parented without keeping world position, then `at` is applied as a world position,
            // so callers always pass world coordinates.
            go.transform.SetParent(parent, false);
            go.transform.position = at;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer render = go.AddComponent<MeshRenderer>();
            render.sharedMaterial = material;
            render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return go;
        }

        /// <summary>
        /// day traded for night: the koi follows the hour, so they never look
        /// back-lit after the sky changes.
        /// </summary>
        internal static void FollowHour()
        {
            // every swimming koi calls this each frame; it returns early until the material exists
            // and the hour has changed.
            if (!koiMaterial || night == ValleyLook.Night)        return;
            night = ValleyLook.Night;
            koiMaterial.SetFloat("_Glow", night ? 0.3f : 0.85f);
        }

        internal static UnityEngine.Material Material { get { Materials(); return koiMaterial; } }
        #endregion

        #region meshes
        /// <summary>
        /// a copy of the fourth material of `FinalValleySealSunModel`, or a
        /// plain standard one when it is missing; then the meshes.
        /// </summary>
        static void Materials()
        {
            // koiMaterial doubles as the built flag: the meshes are made in the same pass, so once
            // it exists they do too.
            if (koiMaterial)   return;
            UnityEngine.AssetBundle props = ValleyContent.Props;
            GameObject model = props ? props.LoadAsset<GameObject>("FinalValleySealSunModel") : null;
            UnityEngine.Material[] mats = model && model.GetComponent<MeshRenderer>()
                ? model.GetComponent<MeshRenderer>().sharedMaterials
                : new UnityEngine.Material[0];
            // the bundle material is copied, so the changes below leave the original alone; with
            // no bundle, model or renderer, or fewer than four materials, a Standard-shader
            // material is made instead.
            koiMaterial = mats.Length > 3 && mats[3] ? new UnityEngine.Material(mats[3])
                                                     : new UnityEngine.Material(Shader.Find("Standard"));
            koiMaterial.name = "matValleyKoi";
            // properties are only set where the shader has them, so the Standard fallback is left
            // as it is.
            if (koiMaterial.HasProperty("_Breath")) koiMaterial.SetFloat("_Breath", 0f);
            // the hour is recorded here, so the first FollowHour sees no change and sets nothing.
            night = ValleyLook.Night;
            if (koiMaterial.HasProperty("_Glow"))     koiMaterial.SetFloat("_Glow", night ? 0.3f : 0.85f);

            koiBody = KoiBody();
            koiTail = KoiTail();
            basin = Basin();
            basinWater = Disc(BasinWaterRadius, BasinLevel, new Color32(52, 66, 74, 255));
        }

        static Mesh KoiBody()
        {
            List<Vector3> vertices = new List<Vector3>();
            List<Color32> colours = new List<Color32>();
            List<int> triangles = new List<int>();
            // 15 rings of 10 vertices run from the head at z 0.5 to the tail at z -0.32; girth is
            // 0.012 at both ends and peaks at 0.182 where along to the 0.55 is one half, near
            // along 0.28, so the fish is thickest toward the head.
            const int rings = 14, sides = 10;
            for (int i = 0; i <= rings; i++)
            {
                float along = (float)i / rings;
                float z = Mathf.Lerp(0.5f, -0.32f, along);
                float girth = 0.17f * Mathf.Pow(Mathf.Sin(Mathf.PI * Mathf.Pow(along, 0.55f)), 0.8f) + 0.012f;

                for (int k = 0; k < sides; k++)
                {
                    float around = k * Mathf.PI * 2f / sides;
                    float c = Mathf.Sin(around);
                    // x is width and y height, flattened to 0.95; c, the sine, tells how high
                    // round the body the vertex lies.
                    vertices.Add(new Vector3(Mathf.Cos(around) * girth, c * girth * 0.95f, z));
                    // Perlin noise is fixed for given inputs, so every koi gets the same spots;
                    // below c -0.2 is belly, spots only show from c -0.1 up, and the band between
                    // is always white.
                    bool spot = Mathf.PerlinNoise(z * MarkRadius + 3.1f, Mathf.Cos(around) * 1.8f + 7.3f) > 0.5f;
                    colours.Add(c < -0.2f ? belly : (spot && c > -0.1f ? rust : white));
                }
            }
            for (int i = 0; i < rings; i++)
                for (int k = 0; k < sides; k++)
                {
                    int a = i * sides + k;
                    // the modulo closes each ring by joining the last side to the first; the ends
                    // get no caps, only the 0.012 girth.
                    int b = i * sides + (k + 1) % sides;
                    triangles.AddRange(new[] { a, a + sides, b, b, a + sides, b + sides });
                }

            // two side fins mirrored in x, with their corner order swapped, and one fin along the
            // back.
            Fin(vertices, colours, triangles, new Vector3(0.14f, -0.03f, 0.20f), new Vector3(0.14f, -0.03f, 0.04f), new Vector3(0.36f, -0.08f, 0.02f));
            Fin(vertices, colours, triangles, new Vector3(-0.14f, -0.03f, 0.04f), new Vector3(-0.14f, -0.03f, 0.20f), new Vector3(-0.36f, -0.08f, 0.02f));
            Fin(vertices, colours, triangles, new Vector3(0f, 0.15f, 0.14f), new Vector3(0f, 0.08f, -0.18f), new Vector3(0f, 0.22f, -0.06f));
            return Finish("ValleyKoiBody", vertices, colours, triangles);
        }

        static Mesh KoiTail()
        {
            List<Vector3> vertices = new List<Vector3>();
            List<Color32> colours = new List<Color32>();
            List<int> triangles = new List<int>();
            // two blades fanning up and down behind the root, which sits on the body's tail end.
            Fin(vertices, colours, triangles, new Vector3(0f, 0.02f, 0.02f), new Vector3(0f, -0.02f, 0.02f), new Vector3(0f, 0.12f, -0.22f));
            Fin(vertices, colours, triangles, new Vector3(0f, -0.02f, 0.02f), new Vector3(0f, 0.02f, 0.02f), new Vector3(0f, -0.12f, -0.22f));
            return Finish("ValleyKoiTail", vertices, colours, triangles);
        }

        static void Fin(List<Vector3> vertices, List<Color32> colours, List<int> triangles, Vector3 a, Vector3 b, Vector3 c)
        {
            int at = vertices.Count;
            vertices.AddRange(new[] { a, b, c });
            colours.AddRange(new[] { white, white, belly });
            // each triangle is listed in both windings, so the fin shows from either side.
            triangles.AddRange(new[] { at, at + 1, at + 2, at, at + 2, at + 1 });
        }

        /// <summary>
        /// the stone dish a koi swims in on land.
        /// </summary>
        static Mesh Basin()
        {
            // points are radius and height, from the outer foot up over the rim at 0.65 and down
            // inside to the water edge at radius 1.75, height 0.4; the water disc at 0.5 covers
            // that inner edge.
            Vector2[] profile = { new Vector2(2.2f, 0f), new Vector2(2.3f, 0.35f), new Vector2(2.15f, 0.65f), new Vector2(1.85f, 0.65f), new Vector2(BasinWaterRadius, 0.4f) };
            List<Vector3> vertices = new List<Vector3>();
            List<Color32> colours = new List<Color32>();
            List<int> triangles = new List<int>();
            const int rings = 28;

            // 29 columns for 28 segments: the last repeats the first angle so the strips need no
            // wrap, and i % rings gives it the first column's noise, so the seam colours match.
            for (int i = 0; i <= rings; i++)
            {
                float angle = i * Mathf.PI * 2f / rings;
                Vector3 around = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                for (int j = 0; j < profile.Length; j++)
                {
                    vertices.Add(around * profile[j].x + Vector3.up * profile[j].y);
                    float rock = Mathf.PerlinNoise((i % rings) * 0.45f, j * 0.7f);
                    // points 2 and 3 form the rim top and keep full brightness; the rest are
                    // darkened to 72%.
                    float shade = (j == 2 || j == 3) ? 1f : 0.72f;
                    colours.Add(new Color32((byte)(Mathf.Lerp(92f, 138f, rock) * shade), (byte)(Mathf.Lerp(96f, 134f, rock) * shade), (byte)(Mathf.Lerp(82f, 118f, rock) * shade), 255));
                }
            }
            for (int i = 0; i < rings; i++)
                for (int j = 0; j < profile.Length - 1; j++)
                {
                    int a = i * profile.Length + j;
                    int b = a + profile.Length;
                    triangles.AddRange(new[] { a, a + 1, b, b, a + 1, b + 1 });
                }
            return Finish("ValleyKoiBasin", vertices, colours, triangles);
        }

        static Mesh Disc(float radius, float height, Color32 colour)
        {
            const int rings = 24;
            List<Vector3> vertices = new List<Vector3> { Vector3.up * height };
            List<int> triangles = new List<int>();
            for (int i = 0; i < rings; i++)
            {
                float angle = i * Mathf.PI * 2f / rings;
                vertices.Add(new Vector3(Mathf.Cos(angle) * radius, height, Mathf.Sin(angle) * radius));
                // a fan from centre vertex 0; the modulo makes the last triangle end back on
                // vertex 1.
                triangles.AddRange(new[] { 0, 1 + (i + 1) % rings, 1 + i });
            }
            return Finish("ValleyKoiWater", vertices, System.Linq.Enumerable.ToList(System.Linq.Enumerable.Repeat(colour, vertices.Count)), triangles);
        }

        /// <summary>
        /// a flat ring round the way, in bands whose alpha fades in and out
        /// towards the edge.
        /// </summary>
        static Mesh MarkMesh()
        {
            float r = MarkRadius;
            // each point is a radius and an alpha: with r 5.5, a faint 0.07 fill out to 4.45, a
            // half-strength band from 4.65 to 4.75, a dip to 0.09, then a full band from 5.24 to
            // 5.5 fading to nothing at 5.68.
            Vector2[] profile = { new Vector2(0f, 0.07f), new Vector2(r - 1.05f, 0.07f), new Vector2(r - 0.95f, 0.07f),
                                  new Vector2(r - 0.85f, 0.5f), new Vector2(r - 0.75f, 0.5f), new Vector2(r - 0.62f, 0.09f),
                                  new Vector2(r - 0.42f, 0.09f), new Vector2(r - 0.26f, 1f), new Vector2(r, 1f),
                                  new Vector2(r + 0.18f, 0f) };
            const int rings = 72;
            List<Vector3> vertices = new List<Vector3>();
            List<Color32> colours = new List<Color32>();
            List<int> triangles = new List<int>();

            for (int i = 0; i < rings; i++)
            {
                float angle = i * Mathf.PI * 2f / rings;
                Vector3 around = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                foreach (Vector2 p in profile)
                {
                    // the first profile point is the centre, so every angle adds its own copy
                    // there; the whole mesh is flat at y 0.
                    vertices.Add(around * p.x);
                    colours.Add(new Color32(255, 255, 255, (byte)(p.y * 255f)));
                }
            }
            for (int i = 0; i < rings; i++)
            {
                int next = (i + 1) % rings;
                for (int j = 0; j < profile.Length - 1; j++)
                {
                    int a = i * profile.Length + j;
                    int b = next * profile.Length + j;
                    triangles.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                }
            }
            return Finish("ValleyKoiMark", vertices, colours, triangles);
        }

        static Mesh Finish(string name, List<Vector3> vertices, List<Color32> colours, List<int> triangles)
        {
            Mesh mesh = new Mesh { name = name };
            mesh.SetVertices(vertices);
            mesh.SetColors(colours);
            mesh.SetTriangles(triangles, 0);
            // normals are worked out from the triangles, so this must come after they are set.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
        #endregion
    }
}
