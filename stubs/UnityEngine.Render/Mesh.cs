// Stand-in for UnityEngine's Mesh, MeshFilter and MeshCollider (the engine): vertex data held on the CPU, real bounds.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector4[] tans = new Vector4[0];
        Color32[] cols = new Color32[0];
        readonly List<Vector2>[] uvs = { new List<Vector2>(), new List<Vector2>(), new List<Vector2>(), new List<Vector2>() };
        List<int[]> subs = new List<int[]> { new int[0] };

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public bool isReadable { get; internal set; } = true;
        public Bounds bounds { get; set; }

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => SetVertices(value); }
        /// <summary>
        /// Any length is accepted here, unlike Unity, which logs an error when the array's length
        /// differs from the vertex count.
        /// </summary>
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Color32[] colors32 { get => (Color32[])cols.Clone(); set => cols = value == null ? new Color32[0] : (Color32[])value.Clone(); }
        public Vector2[] uv { get => uvs[0].ToArray(); set => SetUVs(0, value); }
        public Vector2[] uv2 { get => uvs[1].ToArray(); set => SetUVs(1, value); }
        /// <summary>
        /// Bounds are left as they were, unlike Unity, where assigning triangles recalculates them.
        /// </summary>
        public int[] triangles { get => subs.SelectMany(s => s).ToArray(); set { subs = new List<int[]> { (int[])(value ?? new int[0]).Clone() }; } }

        public int subMeshCount
        {
            get => subs.Count;
            set { while (subs.Count < value) subs.Add(new int[0]); if (value >= 0 && subs.Count > value) subs.RemoveRange(value, subs.Count - value); }
        }

        public void Clear() { verts = new Vector3[0]; norms = new Vector3[0]; tans = new Vector4[0]; cols = new Color32[0]; foreach (var u in uvs) u.Clear(); subs = new List<int[]> { new int[0] }; bounds = default; }

        public void SetVertices(List<Vector3> v) => SetVertices(v?.ToArray());
        // 16-bit indices reach 65535 vertices at most; past that Unity refuses the vertices.
        public void SetVertices(Vector3[] v)
        {
            v = v ?? new Vector3[0];
            if (indexFormat == IndexFormat.UInt16 && v.Length > 65535) { Debug.LogError("Mesh.vertices is too large. A mesh may not have more than 65535 vertices."); return; }
            verts = (Vector3[])v.Clone();
        }
        public void SetNormals(List<Vector3> n) => norms = n.ToArray();
        public void SetColors(List<Color32> c) => cols = c.ToArray();
        public void SetUVs(int channel, IEnumerable<Vector2> u) { uvs[channel].Clear(); if (u != null) uvs[channel].AddRange(u); }
        /// <summary>
        /// A submesh index past the end grows subMeshCount and the bounds are not recalculated,
        /// unlike Unity, which rejects an out-of-range index with an error and by default
        /// recalculates bounds.
        /// </summary>
        public void SetTriangles(IEnumerable<int> t, int submesh) { subMeshCount = System.Math.Max(subMeshCount, submesh + 1); subs[submesh] = t.ToArray(); }

        public void GetVertices(List<Vector3> into) { into.Clear(); into.AddRange(verts); }
        public void GetNormals(List<Vector3> into) { into.Clear(); into.AddRange(norms); }
        public void GetColors(List<Color32> into) { into.Clear(); into.AddRange(cols); }
        public void GetUVs(int channel, List<Vector2> into) { into.Clear(); into.AddRange(uvs[channel]); }
        public int[] GetTriangles(int submesh) => (int[])subs[submesh].Clone();

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }

        // Area-weighted face normals summed per vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var s in subs)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    var f = Vector3.Cross(verts[s[i + 1]] - verts[s[i]], verts[s[i + 2]] - verts[s[i]]);
                    n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        // Tangents along the first UV's u direction, made orthogonal to the normal.
        public void RecalculateTangents()
        {
            var t = new Vector3[verts.Length];
            var uv0 = uvs[0];
            if (uv0.Count >= verts.Length)
                foreach (var s in subs)
                    for (int i = 0; i + 2 < s.Length; i += 3)
                    {
                        int a = s[i], b = s[i + 1], c = s[i + 2];
                        Vector3 e1 = verts[b] - verts[a], e2 = verts[c] - verts[a];
                        Vector2 d1 = uv0[b] - uv0[a], d2 = uv0[c] - uv0[a];
                        float r = d1.x * d2.y - d2.x * d1.y;
                        if (Mathf.Abs(r) < 1e-12f) continue;
                        var dir = (e1 * d2.y - e2 * d1.y) / r;
                        t[a] += dir; t[b] += dir; t[c] += dir;
                    }
            tans = new Vector4[verts.Length];
            for (int i = 0; i < t.Length; i++)
            {
                var n = i < norms.Length ? norms[i] : Vector3.zero;
                var v = (t[i] - n * Vector3.Dot(n, t[i])).normalized;
                // The w component is always 1 here, while Unity sets it to 1 or -1 by the
                // handedness of the UV layout.
                tans[i] = new Vector4(v.x, v.y, v.z, 1f);
            }
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var c = new List<Color32>(); var u0 = new List<Vector2>();
            var parts = new List<int[]>();
            foreach (var ci in combine)
            {
                if (!ci.mesh) continue;
                int start = v.Count, count = ci.mesh.verts.Length;
                var m = ci.transform;
                v.AddRange(useMatrices ? ci.mesh.verts.Select(p => m.MultiplyPoint3x4(p)) : ci.mesh.verts);
                // Normals are copied without the matrix, unlike Unity, which transforms them when
                // useMatrices is set. Tangents and UV channels past the first are dropped.
                n.AddRange(ci.mesh.norms.Length == count ? ci.mesh.norms : new Vector3[count]);
                c.AddRange(ci.mesh.cols.Length == count ? ci.mesh.cols : Enumerable.Repeat(new Color32(255, 255, 255, 255), count));
                u0.AddRange(ci.mesh.uvs[0].Count == count ? ci.mesh.uvs[0] : (IEnumerable<Vector2>)new Vector2[count]);
                parts.Add(ci.mesh.subs[ci.subMeshIndex < ci.mesh.subs.Count ? ci.subMeshIndex : 0].Select(i => i + start).ToArray());
            }
            Clear();
            SetVertices(v); norms = n.ToArray(); cols = c.ToArray(); uvs[0].AddRange(u0);
            subs = mergeSubMeshes || parts.Count == 0 ? new List<int[]> { parts.SelectMany(p => p).ToArray() } : parts;
            RecalculateBounds();
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        // The mesh's local box carried through this transform into world space.
        public override Bounds bounds
        {
            get
            {
                if (!sharedMesh || !transform) return base.bounds;
                var m = sharedMesh.bounds;
                Bounds w = default;
                for (int i = 0; i < 8; i++)
                {
                    var p = transform.TransformPoint(new Vector3(i % 2 == 0 ? m.min.x : m.max.x, i / 2 % 2 == 0 ? m.min.y : m.max.y, i / 4 == 0 ? m.min.z : m.max.z));
                    if (i == 0) w = new Bounds(p, Vector3.zero); else w.Encapsulate(p);
                }
                return w;
            }
        }

        // A ray (radius 0) meets the mesh's triangles, both faces; sweeps and convex colliders use the box.
        internal override bool Cast(Ray ray, float radius, float maxDistance, out RaycastHit hit)
        {
            if (radius > 0f || convex || !sharedMesh || !transform) return base.Cast(ray, radius, maxDistance, out hit);
            var v = sharedMesh.vertices;
            for (int i = 0; i < v.Length; i++) v[i] = transform.TransformPoint(v[i]);
            var tris = sharedMesh.triangles;
            float best = float.MaxValue; Vector3 normal = default;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
                var p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-9f) continue;
                var s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0f || u > 1f) continue;
                var q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(ray.direction, q) / det;
                if (w < 0f || u + w > 1f) continue;
                float t = Vector3.Dot(e2, q) / det;
                if (t < 0f || t >= best) continue;
                best = t;
                normal = Vector3.Cross(e1, e2).normalized;
                // Back faces are hit too, with the normal turned toward the ray. Unity by default
                // misses a mesh's back faces (Physics.queriesHitBackfaces).
                if (Vector3.Dot(normal, ray.direction) > 0f) normal = -normal;
            }
            return Finish(best < float.MaxValue, ray, best, normal, 0f, maxDistance, out hit);
        }
    }
}
