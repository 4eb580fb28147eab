// Stand-in for UnityEngine's Renderer family and MaterialPropertyBlock (the engine): materials and settings held; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool ownMaterials;
        MaterialPropertyBlock block;
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        // Nothing renders here, so no renderer is ever seen by a camera.
        public bool isVisible => false;

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; ownMaterials = false; }
        }
        // A copy of the array, as in Unity; edits count once assigned back.
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set { mats = (Material[])(value ?? new Material[0]).Clone(); ownMaterials = false; } }

        // First use gives this renderer its own copies of its materials.
        public Material material { get { Own(); return sharedMaterial; } set => sharedMaterial = value; }
        void Own()
        {
            if (ownMaterials) return;
            for (int i = 0; i < mats.Length; i++)
                if (mats[i]) mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
            ownMaterials = true;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = properties == null ? null : new MaterialPropertyBlock(); block?.CopyFrom(properties); }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Clear(); if (block != null) dest.CopyFrom(block); }

        // The local box this renderer covers; the base covers a point.
        internal virtual Bounds? LocalBounds => null;
        public Bounds bounds
        {
            get
            {
                var t = transform;
                if (LocalBounds is not Bounds m) return new Bounds(t ? t.position : Vector3.zero, Vector3.zero);
                Bounds w = default;
                for (int i = 0; i < 8; i++)
                {
                    var p = t.TransformPoint(new Vector3(i % 2 == 0 ? m.min.x : m.max.x, i / 2 % 2 == 0 ? m.min.y : m.max.y, i / 4 == 0 ? m.min.z : m.max.z));
                    if (i == 0) w = new Bounds(p, Vector3.zero); else w.Encapsulate(p);
                }
                return w;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds? LocalBounds { get { var f = GetComponent<MeshFilter>(); return f && f.sharedMesh ? f.sharedMesh.bounds : (Bounds?)null; } }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds? LocalBounds => sharedMesh ? sharedMesh.bounds : (Bounds?)null;
    }

    /// <summary>
    /// It gives no local box, so its bounds are a point at the transform, unlike Unity, where this
    /// renderer's bounds cover its particles.
    /// </summary>
    public class ParticleSystemRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float minVertexDistance { get; set; } = 0.1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve(new Keyframe(0f, 1f));
        public Gradient colorGradient { get; set; } = new Gradient();
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool emitting { get; set; } = true;
        /// <summary>
        /// Empty, because no trail points are kept here, whereas Unity's Clear removes all points
        /// the trail has laid down.
        /// </summary>
        public void Clear() { }
    }

    public class LineRenderer : Renderer { }

    // Per-renderer overrides of material properties, by property id.
    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public void Clear() => values.Clear();
        internal void CopyFrom(MaterialPropertyBlock other) { foreach (var kv in other.values) values[kv.Key] = kv.Value; }
        public void SetFloat(int id, float value) => values[id] = value;
        public float GetFloat(int id) => values.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
    }
}
