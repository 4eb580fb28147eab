/*
 * Loads a mesh file embedded in the assembly and turns each piece into a textured child object
 * under a group per root name, all held in one inactive prefab that survives scene loads. Make
 * builds that prefab on its first call and hands out active copies of it; Build is never attempted
 * a second time. Build also fills the public bounds and crowns from the same vertex data, so both
 * are only meaningful once a Make call has built successfully. Resource is the shared reader for
 * embedded files, and AllavoVariants uses it for icons too.
 */
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using RoR2;
using UnityEngine;

namespace DravaRio
{
    // the valley's statues, built once from the embedded statues.kzv model and its textures;
    // Make() hands out a fresh copy of the hidden prefab
    static class AllavoValleyStatues
    {
        // the combined bounds of every statue mesh
        public static Bounds bounds;

        /// <summary>
        /// The template that copies are made from; it is never handed out itself.
        /// </summary>
        static GameObject prefab;
        /// <summary>
        /// Stays true after any early return from Build, which keeps Make from trying again.
        /// </summary>
        static bool failed;

        public static GameObject Make()
        {
            // Build runs only while no prefab exists and no attempt has failed, so it runs at most
            // once.
            if (!prefab && !failed) Build();
            if (!prefab) return null;
            // The copy inherits the prefab's inactive state, which is why it is switched on below.
            var statues = Object.Instantiate(prefab);
            statues.name = "AllavoValleyStatues";
            statues.SetActive(true);
            return statues;
        }

        static void Build()
        {
            // Assumed failed until the last line of Build, so every return before that leaves it
            // true.
            failed = true;
            var kzv = Resource("statues.kzv");
            if (kzv == null) return;
            var shader = LegacyResourcesAPI.Load<Shader>("Shaders/Deferred/HGStandard");
            // Every material needs this shader, so nothing is built without it.
            if (!shader) { Log.Error("Valley: no HGStandard shader"); return; }

            prefab = new GameObject("AllavoValleyStatuesPrefab");
            // Inactive so the template neither renders nor collides, and DontDestroyOnLoad keeps
            // it across scene changes.
            prefab.SetActive(false);
            Object.DontDestroyOnLoad(prefab);

            var materials = new Dictionary<string, Material>();         // texture name -> material
            var byRoot = new Dictionary<string, List<CombineInstance>>();   // root -> its meshes
            var points = new Dictionary<string, List<Vector3>>();   // root -> its vertices
            bool first = true;

            using (var reader = new BinaryReader(new MemoryStream(kzv)))
            {
                // After this tag come a piece count and, for each piece, a root string, a path
                // string, a vertex count, that many positions (3 floats), normals (3 floats) and
                // uvs (2 floats), then an index count and that many int indices.
                if (new string(reader.ReadChars(4)) != "KZV1") { Log.Error("Valley: statues.kzv isn't KZV1"); return; }
                int pieces = reader.ReadInt32();
                for (int i = 0; i < pieces; i++)
                {
                    // Pieces sharing a root form one figure; the path names the part and also
                    // picks its texture.
                    string root = Text(reader);
                    string path = Text(reader);
                    int vertices = reader.ReadInt32();
                    var positions = new Vector3[vertices];
                    var normals = new Vector3[vertices];
                    var uvs = new Vector2[vertices];
                    for (int v = 0; v < vertices; v++)
                        positions[v] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    for (int v = 0; v < vertices; v++)
                        normals[v] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    for (int v = 0; v < vertices; v++)
                        uvs[v] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    int indices = reader.ReadInt32();
                    var triangles = new int[indices];
                    for (int t = 0; t < indices; t++) triangles[t] = reader.ReadInt32();

                    var mesh = new Mesh { name = root + " " + path };
                    // The default 16-bit index format can address only 65536 vertices, so larger
                    // pieces switch to 32-bit indices.
                    if (vertices > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                    mesh.vertices = positions;
                    mesh.normals = normals;
                    mesh.uv = uvs;
                    mesh.triangles = triangles;
                    // The recalculated bounds feed the overall bounds below; tangents are derived
                    // from the normals and uvs just set.
                    mesh.RecalculateBounds();
                    mesh.RecalculateTangents();

                    // Find looks only at direct children, so each root name maps to exactly one
                    // group under the prefab.
                    var rootGo = prefab.transform.Find(root);
                    if (!rootGo) { rootGo = new GameObject(root).transform; rootGo.SetParent(prefab.transform, false); }
                    var part = new GameObject(path);
                    part.transform.SetParent(rootGo, false);
                    part.AddComponent<MeshFilter>().sharedMesh = mesh;
                    var renderer = part.AddComponent<MeshRenderer>();
                    // Materials are cached by path, so pieces with the same path share one
                    // material.
                    renderer.sharedMaterial = MaterialFor(path, shader, materials);
                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

                    if (!byRoot.TryGetValue(root, out var meshes)) byRoot[root] = meshes = new List<CombineInstance>();
                    // An identity matrix fits because each part sits at its group's origin with no
                    // offset of its own.
                    meshes.Add(new CombineInstance { mesh = mesh, transform = Matrix4x4.identity });

                    if (!points.TryGetValue(root, out var rootPoints)) points[root] = rootPoints = new List<Vector3>();
                    rootPoints.AddRange(positions);

                    // The first piece seeds the bounds; encapsulating into a default Bounds would
                    // drag the origin in.
                    if (first) bounds = mesh.bounds;
                    else bounds.Encapsulate(mesh.bounds);
                    first = false;
                }
            }

            // where each figure's head is: the mean of its highest vertices
            crowns.Clear();
            foreach (var file in points)
            {
                // Per root, the lowest and highest vertex heights.
                float top = float.MinValue, bottom = float.MaxValue;
                foreach (var v in file.Value) { top = Mathf.Max(top, v.y); bottom = Mathf.Min(bottom, v.y); }
                // For a root spanning y 0 to 50, cut = 50 - 50 * 0.04 = 48, so only vertices at 48
                // or above are averaged.
                float cut = top - (top - bottom) * 0.04f;       // the top 4% of its height
                var sum = Vector3.zero;
                int n = 0;
                foreach (var v in file.Value) if (v.y >= cut) { sum += v; n++; }
                // Any vertex at the top height passes the cut, so the fallback is reached only for
                // a root with no vertices.
                crowns[file.Key] = n > 0 ? sum / n : new Vector3(0, top, 0);
                Log.Info($"Valley: {file.Key}'s crown at {crowns[file.Key]:F1} (statue units), {top - bottom:F0} tall");
            }

            // one combined mesh collider per root, on the ignore-raycast layer
            foreach (var kv in byRoot)
            {
                // 32-bit indices because one root's pieces together can exceed the 16-bit vertex
                // limit.
                var hull = new Mesh { name = kv.Key + " collider", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
                // Merges every piece of the root into a single submesh and ignores the identity
                // matrices.
                hull.CombineMeshes(kv.Value.ToArray(), true, false);
                var colliding = new GameObject("Collider") { layer = 2 };   // ignore raycasts
                colliding.transform.SetParent(prefab.transform.Find(kv.Key), false);
                colliding.AddComponent<MeshCollider>().sharedMesh = hull;
            }
            // Reached only after every piece and collider has been built.
            failed = false;
        }

        // one material per texture, with a pale stone tint
        static Material MaterialFor(string texture, Shader shader, Dictionary<string, Material> made)
        {
            // One material per texture name; repeated paths return the cached one.
            if (made.TryGetValue(texture, out var material)) return material;
            material = new Material(shader) { name = "matAllavoValley " + texture };
            // Without a matching PNG the material keeps the tint below but has no texture.
            var png = Resource(texture + ".png");
            if (png != null)
            {
                // The 2x2 size is a placeholder that LoadImage replaces with the PNG's own size;
                // mipmaps are on.
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                ImageConversion.LoadImage(tex, png);
                tex.wrapMode = TextureWrapMode.Repeat;
                tex.anisoLevel = 4;
                material.SetTexture("_MainTex", tex);
            }
            material.SetColor("_Color", new Color(0.86f, 0.88f, 0.92f, 1f));
            material.SetFloat("_SpecularStrength", 0.05f);
            material.SetFloat("_Smoothness", 0.1f);
            // A cull value of zero draws both faces of each triangle.
            material.SetInt("_Cull", 0);
            material.EnableKeyword("DITHER");
            made[texture] = material;
            return material;
        }

        /// <summary>
        /// Reads a 4-byte length, then that many UTF-8 bytes; "abc" is stored as 3 followed by
        /// three bytes.
        /// </summary>
        static string Text(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            return System.Text.Encoding.UTF8.GetString(reader.ReadBytes(length));
        }

        /// <summary>
        /// The name must match the manifest resource name exactly; when it is absent the method
        /// logs an error and returns null.
        /// </summary>
        internal static byte[] Resource(string name)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                if (stream == null) { Log.Error("Valley: no " + name + " in the dll"); return null; }
                var bytes = new byte[stream.Length];
                int read = 0;
                // Read may return fewer bytes than asked, so it loops; at end of stream it stops
                // and leaves the rest of the array zeroed.
                while (read < bytes.Length) { int n = stream.Read(bytes, read, bytes.Length - read); if (n <= 0) break; read += n; }
                return bytes;
            }
        }

        // each figure's head, in statue units, set in Build()
        public static readonly Dictionary<string, Vector3> crowns = new Dictionary<string, Vector3>();
    }
}
