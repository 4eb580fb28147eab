// Stand-in for UnityEngine.UI (the engine's uGUI): graphics, selectables, button clicks, layout/scroll/mask holders.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget = true;
        public virtual Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        internal override void OnActivated() { RectTransform.Ensure(this); base.OnActivated(); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public float fillAmount = 1f;
        public float pixelsPerUnitMultiplier = 1f;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor;
        internal static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f), selectedColor = new Color(0.96f, 0.96f, 0.96f)
        };
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown;
        internal static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    // Something the pointer and the event system can enter, select and leave; it remembers its state.
    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        [SerializeField] bool m_Interactable = true;
        public Transition transition = Transition.ColorTint;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public Navigation navigation = Navigation.defaultNavigation;
        public Graphic targetGraphic;
        protected bool isPointerInside, hasSelection;

        /// <summary>
        /// Setting this to false only stores the flag; in Unity it also clears the event system's
        /// selection when this object is the one selected.
        /// </summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        // Interactable unless a CanvasGroup above says otherwise.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.enabled && g.ignoreParentGroups) return true;
                }
            return true;
        }

        /// <summary>
        /// These handlers only record pointer and selection flags; no color tint, sprite swap or
        /// animation transition is ever applied, whereas Unity re-evaluates the selection state and
        /// plays the transition.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;
        public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        protected void Press()
        {
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float minHeight = -1, preferredHeight = -1;
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;
    }

    public class RectMask2D : UIBehaviour { }
    public class Mask : UIBehaviour { public bool showMaskGraphic = true; }
    public class GraphicRaycaster : BaseRaycaster { }

    // Scales its root canvas from the screen size (ScaleWithScreenSize) or a constant factor.
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight }
        public ScaleMode uiScaleMode;
        public ScreenMatchMode screenMatchMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight;
        public float scaleFactor = 1f;

        protected virtual void OnEnable() => Handle();
        protected virtual void Update() => Handle();

        void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (!canvas || !canvas.isRootCanvas) return;
            // ConstantPhysicalSize also falls through to the plain scaleFactor here, while Unity
            // derives that mode's factor from the screen DPI.
            float f = scaleFactor;
            // Width and height factors blended in log space by matchWidthOrHeight.
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize && referenceResolution.x > 0 && referenceResolution.y > 0)
                f = Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(Screen.width / referenceResolution.x, 2f), Mathf.Log(Screen.height / referenceResolution.y, 2f), matchWidthOrHeight));
            canvas.scaleFactor = f;
        }
    }

    // No layout groups run in the stand-in, so a rebuild has nothing to place.
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
