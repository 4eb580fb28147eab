// Stand-in for UnityEngine's Canvas, CanvasGroup and RenderMode (the engine's UI module): sorting and fade state, nothing drawn.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        float scale = 1f;
        public RenderMode renderMode;
        public int sortingOrder;
        public bool overrideSorting;
        public int sortingLayerID;
        public string sortingLayerName = "Default";

        internal override void OnActivated() => RectTransform.Ensure(this);

        // A root canvas has no canvas above it; its scale factor scales its transform.
        public bool isRootCanvas => !(transform.parent && transform.parent.GetComponentInParent<Canvas>(true));
        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c) root = c; }
                return root;
            }
        }
        public float scaleFactor
        {
            get => scale;
            set { scale = value; if (isRootCanvas && renderMode != RenderMode.WorldSpace) transform.localScale = Vector3.one * value; }
        }
    }

    // Fades and gates a subtree: alpha multiplies down, interactable/blocksRaycasts apply to the selectables under it.
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }
}
