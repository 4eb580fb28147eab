// Stand-in for the game's UI basics (RoR2.UI): MPButton/HGButton, MPEventSystem, gamepad input events, glyphs, label controllers, allocators.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RoR2.UI
{
    // The game's button: a Button that also raises its own select/deselect events.
    public class MPButton : Button
    {
        public bool allowAllEventSystems, defaultFallbackButton;
        public UnityEvent onSelect = new UnityEvent(), onDeselect = new UnityEvent();

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); onSelect?.Invoke(); }
        public override void OnDeselect(BaseEventData eventData) { base.OnDeselect(eventData); onDeselect?.Invoke(); }
    }

    // A button with a hover line (a language token) for the screen's hover panel.
    public class HGButton : MPButton
    {
        public string hoverToken;
        public bool updateTextOnHover = true;
    }

    // A local player's event system: it knows the player's Rewired input and whether a pad or the mouse drives it.
    public class MPEventSystem : EventSystem
    {
        public enum InputSource { MouseAndKeyboard, Gamepad }
        public Player player;
        public InputSource currentInputSource;
    }

    // Invokes its event when its action is pressed on the first local event system's player.
    public class HGGamepadInputEvent : MonoBehaviour
    {
        public string actionName;
        public UnityEvent actionEvent = new UnityEvent();

        void Update()
        {
            var system = EventSystem.current as MPEventSystem;
            if (!system || system.player == null || string.IsNullOrEmpty(actionName) || ReInput.mapping.GetAction(actionName) == null) return;
            if (system.player.GetButtonDown(actionName)) actionEvent.Invoke();
        }
    }

    // The glyph text (a TMP sprite tag) for an action's binding per input source: no action has a glyph here, so "".
    public static class Glyphs
    {
        public static string GetGlyphString(MPEventSystem eventSystem, string actionName, AxisRange axisRange = AxisRange.Full)
            => GetGlyphString(eventSystem, actionName, axisRange, eventSystem ? eventSystem.currentInputSource : MPEventSystem.InputSource.MouseAndKeyboard, false);
        public static string GetGlyphString(MPEventSystem eventSystem, string actionName, AxisRange axisRange, MPEventSystem.InputSource currentInputSource, bool forceRefresh = false)
            => "";
    }

    // Writes its action's glyph into the label on the same object.
    public class InputBindingDisplayController : MonoBehaviour
    {
        public string actionName;
        public AxisRange axisRange;

        void Update()
        {
            var label = GetComponent<TMP_Text>();
            if (label) label.text = Glyphs.GetGlyphString(EventSystem.current as MPEventSystem, actionName, axisRange);
        }
    }

    // Writes its token's text in the current language into the label on the same object.
    public class LanguageTextMeshController : MonoBehaviour
    {
        [SerializeField] string _token;
        public string token { get => _token; set { _token = value; Apply(); } }
        void Start() => Apply();
        void Apply()
        {
            var label = GetComponent<TMP_Text>();
            if (label && _token != null) label.text = Language.GetString(_token);
        }
    }

    // Keeps a list of copies of one prefab under a container, making or destroying copies to reach a count.
    public class UIElementAllocator<T> where T : Component
    {
        readonly RectTransform containerTransform;
        readonly GameObject elementPrefab;
        readonly List<T> list = new List<T>();
        public readonly ReadOnlyCollection<T> elements;

        public UIElementAllocator(RectTransform containerTransform, GameObject elementPrefab)
        {
            this.containerTransform = containerTransform;
            this.elementPrefab = elementPrefab;
            elements = list.AsReadOnly();
        }

        public void AllocateElements(int desiredCount)
        {
            if (desiredCount < 0) desiredCount = 0;
            while (list.Count > desiredCount)
            {
                var last = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
                if (last) Object.Destroy(last.gameObject);
            }
            while (list.Count < desiredCount)
            {
                var go = Object.Instantiate(elementPrefab, containerTransform, false);
                go.SetActive(true);
                list.Add(go.GetComponent<T>());
            }
        }

        public void MoveElementsToContainerEnd()
        {
            foreach (var e in list) if (e) e.transform.SetAsLastSibling();
        }
    }

    namespace SkinControllers
    {
        // Styles a button; the recommended sizes apply to its LayoutElement when on.
        public class ButtonSkinController : MonoBehaviour
        {
            public bool useRecommendedButtonWidth = true, useRecommendedButtonHeight = true;
        }
    }
}

namespace RoR2.HudOverlay
{
    // src only opens this namespace, which needs one type to exist in the assembly.
    public static class HudOverlayManager { }
}
