// Stand-in for UnityEngine's RectTransform (the engine's UI transform): anchors, pivot, size, rect math.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f);
        Vector2 size = new Vector2(100f, 100f);

        // UI components need a RectTransform (Unity's RequireComponent); this swaps a plain Transform for one.
        internal static void Ensure(Component c)
        {
            if (c.gameObject && !(c.transform is RectTransform)) c.gameObject.AddComponent(typeof(RectTransform));
        }

        // A root screen-space canvas covers the screen (in its own scaled units); otherwise null.
        static Vector2? ScreenSize(Transform t)
        {
            var canvas = t ? t.GetComponent<Canvas>() : null;
            if (!canvas || canvas.renderMode == RenderMode.WorldSpace || !canvas.isRootCanvas) return null;
            return new Vector2(Screen.width, Screen.height) / Mathf.Max(1e-4f, canvas.scaleFactor);
        }
        // The size and lower-left corner (in the parent's space) of what this rect stretches against.
        Vector2 ParentSize() => parent is RectTransform p ? p.rect.size : ScreenSize(parent) ?? Vector2.zero;
        Vector2 ParentMin() => parent is RectTransform p ? p.rect.min : -ParentSize() * 0.5f;
        // The point between the anchors (at pivot fraction) in the parent's space; anchoredPosition is measured from it.
        Vector2 AnchorRef()
        {
            Vector2 ps = ParentSize(), pm = ParentMin();
            return new Vector2(pm.x + ps.x * Mathf.Lerp(aMin.x, aMax.x, piv.x), pm.y + ps.y * Mathf.Lerp(aMin.y, aMax.y, piv.y));
        }

        public Vector2 anchoredPosition
        {
            get { var l = localPosition; return new Vector2(l.x, l.y) - AnchorRef(); }
            set { var r = AnchorRef() + value; localPosition = new Vector3(r.x, r.y, localPosition.z); }
        }
        // Changing anchors or pivot keeps anchoredPosition (the rect moves with the anchors), as in the editor.
        public Vector2 anchorMin { get => aMin; set { var a = anchoredPosition; aMin = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get => aMax; set { var a = anchoredPosition; aMax = value; anchoredPosition = a; } }
        public Vector2 pivot { get => piv; set { var a = anchoredPosition; piv = value; anchoredPosition = a; } }
        public Vector2 sizeDelta { get => size; set => size = value; }

        public Rect rect
        {
            get
            {
                var ps = ParentSize();
                var s = ScreenSize(this) ?? new Vector2(ps.x * (aMax.x - aMin.x) + size.x, ps.y * (aMax.y - aMin.y) + size.y);
                return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
            }
        }

        // Edges relative to the anchors: offsetMin is the lower-left corner's, offsetMax the upper-right's.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(size, piv);
            set
            {
                var d = value - offsetMin;
                size -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - piv);
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(size, Vector2.one - piv);
            set
            {
                var d = value - offsetMax;
                size += d;
                anchoredPosition += Vector2.Scale(d, piv);
            }
        }

        // Corners in world space: bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
        void GetLocalCorners(Vector3[] c)
        {
            var r = rect;
            c[0] = new Vector3(r.xMin, r.yMin, 0);
            c[1] = new Vector3(r.xMin, r.yMax, 0);
            c[2] = new Vector3(r.xMax, r.yMax, 0);
            c[3] = new Vector3(r.xMax, r.yMin, 0);
        }
    }
}
