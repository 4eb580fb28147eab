using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.UI;
using RoR2.UI.MainMenu;
using RoR2.UI.SkinControllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DravaRio
{
    /// <summary>The Final Valley's two switches, set on the title screen. One turns the two statues on and off,
    /// the other makes Naruto and Sasuke start clashing over them. A third, beside them, picks the voices' language.
    /// 
    /// They are copies of one of the title's own buttons, parented onto the title screen in columns of their own at
    /// its bottom right.</summary>
    internal static class AllavoValleyMenu
    {
        private const string holderName = "AllavoValleySwitches";
        private const string voiceHolderName = "AllavoVoiceSwitch";

        /// <summary>Wide, so the labels don't have to shrink to fit it.</summary>
        private const float width = 225f;
        private const float rowHeight = 28.8f;
        private const float gap = 6f;
        private const float margin = 36f;
        private const float fontSize = 15f;
        private const float fitPadding = 14f;

        /// <summary>How far the copies' artwork is pulled towards orange; their own alpha is kept.</summary>
        private const float tint = 1f;

        internal static void Init()
        {
            On.RoR2.UI.MainMenu.MainMenuController.Start += (orig, self) =>
            {
                orig(self);
                try { Build(self); }
                catch (Exception e) { Log.Error($"Valley: switches: {e}"); }
            };
        }

        /// <summary>Safe to call over and over. Builds what it can and leaves the rest for the next time.</summary>
        internal static void Build(MainMenuController menu)
        {
            if (!menu || !menu.titleMenuScreen) return;
            Transform screen = menu.titleMenuScreen.transform;

            // The language switch, in its own column to the left of the two.
            if (!screen.Find(voiceHolderName))
            {
                var copy = Template(screen);
                if (copy != null)
                {
                    labels.Clear();
                    var column = Holder(screen, voiceHolderName, -(margin + width + gap));
                    string title = AllavoBook.Pick("Voces", "Voices");
                    string japanese = AllavoBook.Pick("JAPONÉS", "JAPANESE");
                    string english = AllavoBook.Pick("INGLÉS", "ENGLISH");
                    Switch(
                        copy,
                        column,
                        -1,
                        () => AllavoVoices.Japanese,
                        value => AllavoVoices.japanese.Value = value,
                        () => title + "\n<color=#FFD27A>" + (AllavoVoices.Japanese ? japanese : english) + "</color>",
                        AllavoBook.Pick(
                            "El idioma en que hablan todos los personajes de Naruto: las voces de Naruto Storm 4 en inglés o en japonés.",
                            "The language every Naruto character speaks: Naruto Storm 4's English or Japanese voices."),
                        rowHeight * 2 + gap,
                        fitTo: new[] { title, japanese, english });
                }
            }

            // Nothing to switch until the model swap has everything it needs.
            if (AllavoValley.Ready().Count == 0)
            {
                Log.Info($"Valley: switches not made yet (pairs {AllavoValley.Ready().Count})");
                return;
            }

            if (screen.Find(holderName)) return;

            var template = Template(screen);
            if (!template)
            {
                Log.Warning("Valley: no title button to copy for the switches");
                return;
            }

            var holder = Holder(screen, holderName, -margin);
            Switch(
                template,
                holder,
                -1,
                () => AllavoValley.shownOn.Value,
                value =>
                {
                    AllavoValley.shownOn.Value = value;
                    if (!value) AllavoValley.clashOn.Value = false;
                },
                OnOff(AllavoBook.Pick("Valle del Fin", "Final Valley"), () => AllavoValley.shownOn.Value),
                AllavoBook.Pick(
                    "Las estatuas del Valle del Fin con Naruto y Sasuke en la pantalla de título. Apagado, no se muestra nada de ello.",
                    "The Final Valley's statues with Naruto and Sasuke on the title screen. Off, none of it shows."));
            Switch(
                template,
                holder,
                0,
                () => AllavoValley.clashOn.Value,
                value => AllavoValley.clashOn.Value = value,
                OnOff(AllavoBook.Pick("Choque en el Valle", "Valley clash"), () => AllavoValley.clashOn.Value),
                AllavoBook.Pick(
                    "Naruto y Sasuke chocan de vez en cuando sobre las estatuas del Valle del Fin. Apagado, solo se quedan de pie sobre ellas.",
                    "Naruto and Sasuke clash now and then over the Final Valley's statues. Off, they just stand on them."));
            Log.Info($"Valley: switches made on {screen.name}, from {template.name}");
        }

        private static Func<string> OnOff(string name, Func<bool> read) =>
            () => name + (read() ? "  <color=#7CFF8A>" + AllavoBook.Pick("SÍ", "ON") + "</color>"
                              : "  <color=#FF7A6A>" + AllavoBook.Pick("NO", "OFF") + "</color>");

        // ---- the column -------------------------------------------------------------------------------------------

        private static RectTransform Holder(Transform screen, string name, float right)
        {
            // Anchored to the screen's bottom right corner, on its own.
            var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(screen, false);
            rect.gameObject.layer = screen.gameObject.layer;
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(1f, 0f);
            rect.sizeDelta = new Vector2(width, rowHeight);
            rect.anchoredPosition = new Vector2(right, margin);
            return rect;
        }

        private static HGButton Template(Transform screen)
        {
            // The title's own Singleplayer button, if it's active and has a label.
            HGButton copy = null;
            foreach (var button in screen.GetComponentsInChildren<HGButton>(false))
            {
                if (!button || !button.name.Contains("Singleplayer") || !button.GetComponentInChildren<TextMeshProUGUI>(true)) continue;
                copy = button;
                break;
            }

            // Otherwise any active button with a label that isn't the profile one.
            foreach (var button in screen.GetComponentsInChildren<HGButton>(false))
            {
                if (copy || !button || button.name.Contains("Profile") || !button.GetComponentInChildren<TextMeshProUGUI>(true)) continue;
                copy = button;
                break;
            }

            return copy;
        }

        // ---- the switches -----------------------------------------------------------------------------------------

        /// <param name="hover">The line shown as the switch is highlighted.</param>
        /// <param name="fitTo">Every line the switch might carry; the widest is what it's sized to.</param>
        private static void Switch(
            HGButton template,
            RectTransform holder,
            int row,
            Func<bool> read,
            Action<bool> write,
            Func<string> text,
            string hover,
            float height = rowHeight,
            string[] fitTo = null)
        {
            // A copy of the template, stripped of the components that would re-measure, re-bind or register it
            // elsewhere.
            var go = UnityEngine.Object.Instantiate(template.gameObject, holder, false);
            go.name = "AllavoValleySwitch" + (row + 1);
            foreach (var component in go.GetComponentsInChildren<Component>(true))
            {
                if (!component) continue;
                string type = component.GetType().Name;
                if (type == "LanguageTextMeshController" ||
                    type == "HGGamepadInputEvent" ||
                    type == "InputBindingDisplayController" ||
                    type == "SetLabelTextToMainUserProfileName" ||
                    type == "ViewableTag" ||
                    component is LayoutElement)
                    UnityEngine.Object.DestroyImmediate(component);
            }
            go.SetActive(true);

            var rect = (RectTransform)go.transform;
            rect.anchorMin = rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(1f, 1f);
            rect.sizeDelta = new Vector2(width, height);
            rect.anchoredPosition = new Vector2(0f, -row * (rowHeight + gap));

            // Sized here, not by the skin.
            var button = go.GetComponent<HGButton>();
            var skin = go.GetComponent<ButtonSkinController>();
            if (skin) skin.useRecommendedButtonWidth = skin.useRecommendedButtonHeight = false;

            // The artwork turned orange, its alpha kept.
            if (button && button.image)
            {
                var color = Color.Lerp(button.image.color, orange, tint);
                color.a = button.image.color.a;
                button.image.color = color;
            }

            var labelText = go.GetComponentInChildren<TextMeshProUGUI>(true);
            if (labelText)
            {
                labelText.enableAutoSizing = true;
                labelText.fontSizeMin = labelText.fontSizeMax = fontSize;

                // Sized to the widest of the lines it may carry, so the font stays the same whichever is shown.
                if (fitTo != null)
                {
                    var label = labelText.rectTransform;
                    label.anchorMin = Vector2.zero;
                    label.anchorMax = Vector2.one;
                    label.offsetMax = label.offsetMin = Vector2.zero;
                    labelText.alignment = TextAlignmentOptions.Center;
                    labelText.enableWordWrapping = false;
                    Fit(labelText, rect, height, fitTo);
                    // And once more after the first frame.
                    AllavoPlugin.instance.StartCoroutine(FitLater(labelText, rect, height, fitTo));
                }
            }

            void Refresh()
            {
                if (labelText) labelText.text = text();
            }

            // Every switch's label is refreshed on any press.
            labels.Add(Refresh);
            Refresh();

            if (button)
            {
                button.onClick = new Button.ButtonClickedEvent();
                button.onClick.AddListener(() =>
                {
                    write(!read());
                    foreach (var refresh in labels) refresh();
                });
                button.interactable = true;
                // No default fallback, and the hover line set to the switch's own.
                SetField(button, "defaultFallbackButton", false);
                SetField(button, "hoverToken", hover);
            }
        }

        private static void SetField(object target, string name, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(
                    name,
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.DeclaredOnly);
                if (field != null && field.FieldType.IsInstanceOfType(value))
                {
                    field.SetValue(target, value);
                    return;
                }
            }
        }

        /// <summary>Sizes the switch to the widest of the words at the fixed font size, plus padding on both sides.</summary>
        private static void Fit(TextMeshProUGUI label, RectTransform rect, float height, string[] words)
        {
            label.enableAutoSizing = false;
            label.fontSize = fontSize;
            float needed = 0f;
            foreach (var word in words) needed = Mathf.Max(needed, label.GetPreferredValues(word).x);
            label.enableAutoSizing = true;
            rect.sizeDelta = new Vector2(Mathf.Ceil(needed + fitPadding * 2f), height);
            Log.Info($"Valley: voices switch {rect.sizeDelta.x:0} wide (font {label.fontSize}, widest word {needed:0})");
        }

        /// <summary>The same fit again, after a frame has passed.</summary>
        private static IEnumerator FitLater(TextMeshProUGUI label, RectTransform rect, float height, string[] words)
        {
            yield return null;
            yield return new WaitForEndOfFrame();
            if (label && rect) Fit(label, rect, height, words);
        }

        private static readonly Color orange = new Color(1f, 0.55f, 0.15f);
        private static readonly List<Action> labels = new List<Action>();
    }
}
