/*
 * Builds the valley's statue scenery once from a binary mesh resource and hands out active copies
 * of it. Make triggers Build on first use. Build turns each record into a mesh under a per-owner
 * GameObject of a hidden, scene-persistent template, sharing one material per texture through
 * MaterialFor. It then derives each owner's crown point and adds one MeshCollider per owner built
 * from the same meshes. The static bounds and crowns are filled only as a side effect of Build, so
 * they stay empty until Make has run once. Resource also serves embedded images to the variant
 * code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace DravaRio
{
    // The statues of the valley, read from the bundled statues.kzv: one GameObject per owner
    // (statue family), one mesh and one MeshRenderer per texture under it, and one collider
    // per owner built out of the same triangles.
    internal static class AllavoValleyStatues
    {
        /// <summary>
        /// Union of every mesh's bounds in template space, which is also an instance's local space
        /// because every mesh sits at identity under its parents.
        /// </summary>
        public static Bounds bounds;
        public static readonly Dictionary<string, Vector3> crowns = [];
        private static GameObject prefab;
        /// <summary>
        /// Set true at the start of Build and cleared only at its very end, so a build that stops
        /// early is not retried by later Make calls.
        /// </summary>
        private static bool failed;

        /// <summary>
        /// Returns a new copy of the template, or null when no template exists; the caller owns and
        /// places the copy.
        /// </summary>
        public static GameObject Make()
        {
            if (!prefab && !failed) Build();
            if (!prefab) return null;
            GameObject instance = UnityEngine.Object.Instantiate(prefab);
            instance.name = "AllavoValleyStatues";
            // The template is inactive, so the copy starts inactive too and has to be activated
            // here.
            instance.SetActive(true);
            return instance;
        }

        private static void Build()
        {
            failed = true;
            byte[] bytes = Resource("statues.kzv");
            if (bytes is null) return;

            // Every material uses the game's deferred standard shader; without it nothing is
            // built.
            Shader shader = LegacyResourcesAPI.Load<Shader>("Shaders/Deferred/HGStandard");
            if (!shader)
            {
                Log.Error("Valley: no HGStandard shader");
                return;
            }

            prefab = new GameObject("AllavoValleyStatuesPrefab");
            // The template is kept inactive so it never renders or collides itself, and it
            // survives scene loads so later stages can still copy it.
            prefab.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(prefab);

            Dictionary<string, Material> made = [];
            Dictionary<string, List<CombineInstance>> owners = [];
            Dictionary<string, List<Vector3>> vertsByOwner = [];
            bool first = true;

            // Layout, little-endian: the four-character tag, an int32 record count, then per
            // record the owner and texture strings, an int32 vertex count, that many positions
            // (three floats), normals (three floats) and UVs (two floats), an int32 index count
            // and that many int32 indices.
            using (BinaryReader reader = new(new MemoryStream(bytes)))
            {
                if (new string(reader.ReadChars(4)) != "KZV1")
                {
                    Log.Error("Valley: statues.kzv isn't KZV1");
                    return;
                }

                int objects = reader.ReadInt32();
                for (int o = 0; o < objects; o++)
                {
                    string owner = Text(reader);
                    string texture = Text(reader);

                    int vertexCount = reader.ReadInt32();
                    Vector3[] vertices = new Vector3[vertexCount];
                    Vector3[] normals = new Vector3[vertexCount];
                    Vector2[] uvs = new Vector2[vertexCount];
                    for (int v = 0; v < vertexCount; v++)
                        vertices[v] = new(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    for (int v = 0; v < vertexCount; v++)
                        normals[v] = new(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    for (int v = 0; v < vertexCount; v++)
                        uvs[v] = new(reader.ReadSingle(), reader.ReadSingle());

                    int indexCount = reader.ReadInt32();
                    int[] triangles = new int[indexCount];
                    for (int i = 0; i < indexCount; i++) triangles[i] = reader.ReadInt32();

                    Mesh mesh = new()
                    {
                        name = owner + " " + texture
                    };
                    // The default 16-bit index format cannot address vertices past 65535, so large
                    // records switch to 32-bit before the triangles are assigned; a 70000-vertex
                    // record gets UInt32, a 40000-vertex one keeps 16-bit.
                    if (vertexCount > 65000) mesh.indexFormat = IndexFormat.UInt32;
                    mesh.vertices = vertices;
                    mesh.normals = normals;
                    mesh.uv = uvs;
                    mesh.triangles = triangles;
                    mesh.RecalculateBounds();
                    // Tangents are computed from the normals and UVs, so this has to follow their
                    // assignment.
                    mesh.RecalculateTangents();

                    // Records with the same owner share one parent, so an owner split across
                    // several textures becomes several children of one GameObject.
                    Transform root = prefab.transform.Find(owner);
                    if (!root)
                    {
                        root = new GameObject(owner).transform;
                        root.SetParent(prefab.transform, false);
                    }

                    GameObject child = new(texture);
                    child.transform.SetParent(root, false);
                    child.AddComponent<MeshFilter>().sharedMesh = mesh;
                    MeshRenderer renderer = child.AddComponent<MeshRenderer>();
                    renderer.sharedMaterial = MaterialFor(texture, shader, made);
                    renderer.shadowCastingMode = ShadowCastingMode.On;

                    if (!owners.TryGetValue(owner, out List<CombineInstance> list)) owners[owner] = list = [];
                    // Identity matrices, because each child mesh already sits at identity under
                    // its owner, so the merged collider lines up with the rendered meshes.
                    list.Add(new()
                    {
                        mesh = mesh,
                        transform = Matrix4x4.identity
                    });

                    if (!vertsByOwner.TryGetValue(owner, out List<Vector3> verts)) vertsByOwner[owner] = verts = [];
                    verts.AddRange(vertices);

                    // The first mesh seeds the bounds; encapsulating into the default zero-size
                    // box would pull the origin into the result.
                    if (first) bounds = mesh.bounds;
                    else bounds.Encapsulate(mesh.bounds);
                    first = false;
                }
            }

            // the crown is the mean of the vertices in the top 4% of each statue's height,
            // the top itself when there are none
            crowns.Clear();
            foreach (KeyValuePair<string, List<Vector3>> pair in vertsByOwner)
            {
                float top = float.MinValue;
                float bottom = float.MaxValue;
                foreach (Vector3 vertex in pair.Value)
                {
                    top = Mathf.Max(top, vertex.y);
                    bottom = Mathf.Min(bottom, vertex.y);
                }

                // Example: a statue spanning y 0 to 50 gives a cut of 48, so only vertices with y
                // of at least 48 are averaged.
                float cut = top - (top - bottom) * 0.04f;
                Vector3 crown = Vector3.zero;
                int count = 0;
                foreach (Vector3 vertex in pair.Value)
                {
                    if (vertex.y < cut) continue;
                    crown += vertex;
                    count++;
                }

                crowns[pair.Key] = count > 0 ? crown / count : new Vector3(0, top, 0);
                Log.Info($"Valley: {pair.Key}'s crown at {crowns[pair.Key]:F1} (statue units), {top - bottom:F0} tall");
            }

            // the collider out of the same triangles, no renderer of its own
            foreach (KeyValuePair<string, List<CombineInstance>> pair in owners)
            {
                // 32-bit indices, since one owner's merged triangles can pass the 16-bit vertex
                // limit even when each part fits on its own.
                Mesh merged = new()
                {
                    name = pair.Key + " collider",
                    indexFormat = IndexFormat.UInt32
                };
                // Merged into one submesh with the matrices ignored, since all parts already share
                // the owner's space.
                merged.CombineMeshes([.. pair.Value], true, false);

                GameObject colliders = new("Collider")
                {
                    layer = 2
                };
                colliders.transform.SetParent(prefab.transform.Find(pair.Key), false);
                colliders.AddComponent<MeshCollider>().sharedMesh = merged;
            }

            failed = false;
        }

        /// <summary>
        /// Returns the cached material for a texture name or creates it from the PNG resource of
        /// that name; when the image is missing, the material still gets the tint and settings but
        /// no main texture.
        /// </summary>
        private static Material MaterialFor(string texture, Shader shader, Dictionary<string, Material> made)
        {
            if (made.TryGetValue(texture, out Material material)) return material;

            material = new Material(shader)
            {
                name = "matAllavoValley " + texture
            };
            byte[] image = Resource(texture + ".png");
            if (image is not null)
            {
                // The 2x2 size is a placeholder that LoadImage replaces with the image's own size;
                // mipmaps are on.
                Texture2D loaded = new(2, 2, TextureFormat.RGBA32, true);
                ImageConversion.LoadImage(loaded, image);
                loaded.wrapMode = TextureWrapMode.Repeat;
                loaded.anisoLevel = 4;
                material.SetTexture("_MainTex", loaded);
            }

            material.SetColor("_Color", new(0.86f, 0.88f, 0.92f));
            material.SetFloat("_SpecularStrength", 0.05f);
            material.SetFloat("_Smoothness", 0.1f);
            // Culling off draws both faces of every triangle.
            material.SetInt("_Cull", (int)CullMode.Off);
            material.EnableKeyword("DITHER");
            made[texture] = material;
            return material;
        }

        /// <summary>
        /// Strings are an int32 byte length followed by that many UTF-8 bytes, not BinaryReader's
        /// own length-prefixed format.
        /// </summary>
        private static string Text(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            return System.Text.Encoding.UTF8.GetString(reader.ReadBytes(length));
        }

        /// <summary>
        /// Reads a whole embedded resource by its exact manifest name, or logs and returns null
        /// when the assembly holds none by that name.
        /// </summary>
        internal static byte[] Resource(string name)
        {
            using Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            if (stream is null)
            {
                Log.Error("Valley: no " + name + " in the dll");
                return null;
            }
            byte[] data = new byte[stream.Length];
            int read = 0;
            // Stream.Read may return fewer bytes than asked for, so this loops until the buffer is
            // full or the stream reports no more data; in that second case the rest of the array
            // stays zero.
            while (read < data.Length)
            {
                int r = stream.Read(data, read, data.Length - read);
                if (r <= 0) break;
                read += r;
            }
            return data;
        }
    }
}
