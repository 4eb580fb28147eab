using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DravaRio
{
    // The in-game "Allavo" button on the character select screen and its help overlay, listing the bond
    // passives and combined techniques for every pair.
    public class AllavoLobby : MonoBehaviour
    {
        const string orangeHex = "#F2A040";

        // Every metric of the overlay is fixed in these coordinates of a 1920x1080 canvas, independent of
        // the screen resolution: a 1920x1080 screen gets 1:1, anything else the same design scaled down (or
        // up) to fit.
        const float panelWidth = 1560f, panelHeight = 880f, pad = 24f;
        const float referenceWidth = 1920f, referenceHeight = 1080f;
        const float buttonGap = 10f;              // between the game's button and ours

        const string buttonText = "ALLAVO";
        static readonly Color orange = new Color(0.95f, 0.6f, 0.2f);
        static readonly Color jumpsuit = new Color(1f, 0.52f, 0.1f);
        static readonly Color jacketBlack = new Color(0.1f, 0.05f, 0.03f, 0.9f);

        static readonly Color windowColor = new Color(0.055f, 0.05f, 0.058f, 0.98f);
        static readonly Color paneColor = new Color(0.085f, 0.078f, 0.088f, 1f);
        static readonly Color rowColor = new Color(0.12f, 0.11f, 0.122f, 1f);
        static readonly Color rowHover = new Color(0.16f, 0.148f, 0.158f, 1f);
        static readonly Color cardColor = new Color(0.118f, 0.108f, 0.12f, 1f);
        static readonly Color textColor = new Color(0.88f, 0.86f, 0.84f);
        static readonly Color dimText = new Color(0.55f, 0.53f, 0.52f);

        CharacterSelectController controller;
        TMP_FontAsset font;
        RectTransform holder, overlayRect;        // overlayRect scales the whole design to the screen
        RectTransform panel;                      // the help window
        RectTransform helpFrame;                  // the help window's screen scale

        // ---- Our copy of the game's button ---------------------------------
        MPButton button;                          // our copy of the game's button (right of it)
        TextMeshProUGUI[] buttonLabels;           // our label instances (their text is ours, whatever the game sets)
        string shown;                             // the character whose pairs the panel shows
        bool open;

        // Pad foothold while the panel is open.
        EventSystem padSystem;
        GameObject selectedBefore;
        MPButton closeButton;

        // ---- Frame and pad glyph --------------------------------------------
        static Texture2D spiral, shine;
        Image backing;                            // a copy of the border, kept exactly under the button
        TextMeshProUGUI glyphLabel;               // the game's key-icon label
        string padGlyph;                          // the pad's icon for the prompt
        readonly List<GameObject> glyphParts = new List<GameObject>();
        readonly List<Row> rows = new List<Row>();
        float padGlyphAt = -10f;
        RectTransform glyphHolder;                // the label's wrapper, the part that gets mirrored
        float glyphBaseX;
        bool glyphPlaced;

        static readonly Dictionary<Sprite, Sprite> grey = new Dictionary<Sprite, Sprite>();
        static readonly Dictionary<Sprite, Sprite> solidGrey = new Dictionary<Sprite, Sprite>();

        // ---- The help window ------------------------------------------------
        // Layout (top to bottom): header with portrait, the "ALLAVO" badge, the character's name and a
        // subtitle; then a partner list on the left beside the selected pair's details on the right.
        const float headerHeight = 112f;
        const float listWidth = 440f;
        const float rowHeight = 74f;
        const float rowGap = 8f;
        const float rowPortrait = 54f;

        readonly Dictionary<string, string> picked = new Dictionary<string, string>();
        RectTransform detail;
        RectTransform listViewport, listContent;
        string selected;

        static bool loggedCanvases;

        // The frame around every piece: window, pair cards, list rows. Radius = pixels-per-
        // unit-multiplier x 16 px of texture.
        const float roundedTexels = 16f;
        static Sprite rounded;

        class Row
        {
            public string partner;
            public int index;
            public bool bond;
            public MPButton button;
            public Image back;
            public GameObject bar;
            public bool hovered;
        }

        internal static void Init()
        {
            On.RoR2.UI.CharacterSelectController.Awake += (orig, self) =>
            {
                orig(self);
                if (!self.GetComponent<AllavoLobby>()) self.gameObject.AddComponent<AllavoLobby>();
            };
        }

        void Start()
        {
            controller = GetComponent<CharacterSelectController>();
            font = controller && controller.survivorName ? controller.survivorName.font : null;

            // Parent on the screen's own canvas so the whole overlay scales with the screen.
            Canvas screen = controller ? controller.GetComponentInParent<Canvas>() : null;
            Transform host = screen ? screen.rootCanvas.transform : transform;

            holder = new GameObject("AllavoLobby", typeof(RectTransform)).GetComponent<RectTransform>();
            holder.SetParent(host, false);
            holder.gameObject.layer = host.gameObject.layer;
            Stretch(holder, 0f);
            holder.SetAsLastSibling();                // last of the screen's children draws on top

            // The whole design lives on a fixed 1920x1080 canvas and is scaled to fit the screen by LateUpdate.
            overlayRect = new GameObject("Frame", typeof(RectTransform)).GetComponent<RectTransform>();
            overlayRect.SetParent(holder, false);
            overlayRect.pivot = overlayRect.anchorMin = overlayRect.anchorMax = new Vector2(0.5f, 0.5f);
            overlayRect.sizeDelta = new Vector2(referenceWidth, referenceHeight);

            SetOpen(false);                           // closed by default
        }

        void OnDestroy()
        {
            foreach (HGGamepadInputEvent gamepad in mutedEvents) if (gamepad) gamepad.enabled = true;
            mutedEvents.Clear();

            if (holder) Destroy(holder.gameObject);   // removing the root kills the panel with it
            if (button) Destroy(button.gameObject);
            if (backing) Destroy(backing.gameObject);
        }

        void LateUpdate()
        {
            if (!holder) return;

            // Scale the whole panel so the design fits the screen whatever its resolution or shape.
            Rect screen = holder.rect;
            float fit = Mathf.Min(screen.width / referenceWidth, screen.height / referenceHeight);
            if (fit > 0f) overlayRect.localScale = Vector3.one * fit;
            if (helpFrame) helpFrame.localScale = overlayRect.localScale;

            string character = Chosen();
            MPButton ready = ReadyButton();           // only copied once the game creates one

            if (!button && ready) button = CopyOf(ready);
            if (button) button.gameObject.SetActive(character != null && ready);
            if (backing) backing.gameObject.SetActive(button && button.gameObject.activeSelf);

            if (character == null) { if (open) SetOpen(false); return; }

            if (open && character != shown) Rebuild(character);     // another character was just picked
            if (button && ready) PlaceButton(ready);

            PadInput();
        }

        // ---------------- Input -------------------------------------------------------------

        // Could come back null while Rewired is not ready yet.
        static string PadActionName()
        {
            Rewired.InputAction action = Rewired.ReInput.isReady ? Rewired.ReInput.mapping.GetAction(6) : null;
            return action == null ? null : action.name;
        }

        int unmuteFrame = -1;
        readonly List<HGGamepadInputEvent> mutedEvents = new List<HGGamepadInputEvent>(); // the game's pad events muted while the panel is open

        void PadInput()
        {
            if (unmuteFrame >= 0 && Time.frameCount >= unmuteFrame)
            {
                unmuteFrame = -1;
                // the game may destroy one of them when the player backs out of the screen
                foreach (HGGamepadInputEvent gamepad in mutedEvents) if (gamepad) gamepad.enabled = true;
                mutedEvents.Clear();
            }

            MPEventSystem events = AllavoPad.PadEventSystem();
            if (!events || events.player == null || !button || !button.gameObject.activeInHierarchy) return;

            // One action toggles the panel; another closes it while it is open.
            if (events.player.GetButtonDown(6)) SetOpen(!open);
            else if (open && events.player.GetButtonDown(15)) SetOpen(false);
        }

        // While the panel is open every gamepad input event on screen is muted and the pad's selection
        // moves into the panel; Unmute hands it back to where it came from.
        void Mute()
        {
            unmuteFrame = -1;
            foreach (HGGamepadInputEvent gamepad in UnityEngine.Object.FindObjectsOfType<HGGamepadInputEvent>())
                if (gamepad.enabled && !mutedEvents.Contains(gamepad)) { gamepad.enabled = false; mutedEvents.Add(gamepad); }

            MPEventSystem padEvents = AllavoPad.PadEventSystem();
            MPButton focus = FocusButton();
            if (padEvents && focus)
            {
                padSystem = padEvents;
                selectedBefore = padEvents.currentSelectedGameObject;
                padEvents.SetSelectedGameObject(focus.gameObject);
            }
        }

        void Unmute()
        {
            // Reactivate a frame late: the closing press shares this frame, so releasing them now would
            // hand that same press to the game's widget underneath.
            if (mutedEvents.Count > 0) unmuteFrame = Time.frameCount + 1;

            if (padSystem)
            {
                if (selectedBefore && selectedBefore.activeInHierarchy) padSystem.SetSelectedGameObject(selectedBefore);
                else padSystem.SetSelectedGameObject(null);
            }
            padSystem = null;
            selectedBefore = null;
        }

        // The game's in-play button for this selection: whichever of the two (ready / unready) is active.
        MPButton ReadyButton()
        {
            if (!controller) return null;
            if (controller.readyButton && controller.readyButton.gameObject.activeInHierarchy) return controller.readyButton;
            if (controller.unreadyButton && controller.unreadyButton.gameObject.activeInHierarchy) return controller.unreadyButton;
            return null;
        }

        // A full copy of the game's widget with the game's own input and language hooks stripped, its
        // glyph parts mirrored and its click wired to the panel.
        MPButton CopyOf(MPButton ready)
        {
            GameObject copy = Instantiate(ready.gameObject, ready.transform.parent, false);
            copy.name = "AllavoButton";

            foreach (Component c in copy.GetComponentsInChildren<Component>(true))
            {
                if (!c) continue;
                string type = c.GetType().Name;
                if (type == nameof(InputBindingDisplayController))
                {
                    // The first binding label becomes our glyph label; any further one is hidden.
                    if (!glyphLabel) glyphLabel = c.GetComponent<TextMeshProUGUI>();
                    else c.gameObject.SetActive(false);
                    DestroyImmediate(c);
                }
                else if (type == nameof(HGGamepadInputEvent) || type == nameof(LanguageTextMeshController)) DestroyImmediate(c);
            }

            GlyphParts(copy.transform);

            MPButton ours = copy.GetComponent<MPButton>();
            if (!ours) { Destroy(copy); return null; }

            // The copied onClick points at the game's screen; ours only toggles the panel.
            ours.onClick = new Button.ButtonClickedEvent();
            ours.onClick.AddListener(() => SetOpen(!open));
            ours.interactable = true;                 // the game greys its widget out until a body is chosen
            SetField(ours, "updateTextOnHover", false);           // its hover points at the game's own label
            SetField(ours, "defaultFallbackButton", false);        // hijacks the screen's default selection
            SetField(ours, "onSelect", new UnityEvent());
            SetField(ours, "onDeselect", new UnityEvent());

            (copy.GetComponent<LayoutElement>() ?? copy.AddComponent<LayoutElement>()).ignoreLayout = true;

            buttonLabels = Array.FindAll(copy.GetComponentsInChildren<TextMeshProUGUI>(true), label => label != glyphLabel);
            SetLabel();
            Personalize(ours);
            return ours;
        }

        // A copy of the border at its spot, kept under the button in a fixed shadow colour.
        void Backing(Image image)
        {
            backing = new GameObject("AllavoButtonBack", typeof(RectTransform)).AddComponent<Image>();
            backing.transform.SetParent(image.transform.parent, false);
            backing.transform.SetSiblingIndex(image.transform.GetSiblingIndex());
            backing.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            backing.sprite = image.sprite;
            backing.type = image.type;
            backing.pixelsPerUnitMultiplier = image.pixelsPerUnitMultiplier;       // corner radius on screen
            backing.color = new Color(0.45f, 0.2f, 0.04f, 1f);                      // the border's shadow
            backing.raycastTarget = false;
        }

        // Recolours the copied button: the saturated border becomes orange, grey frames get an orange tint,
        // the labels are white with a dark outline, and a shine band and a spiral are added on top.
        void Personalize(MPButton copied)
        {
            Log.Info($"Allavo button: transition {copied.transition}, colors normal {copied.colors.normalColor} highlighted {copied.colors.highlightedColor}");
            foreach (Image image in copied.GetComponentsInChildren<Image>(true))
            {
                if (InGlyph(image.transform)) continue;
                Color color = image.color;
                Log.Info($"Allavo button: image {image.name} sprite {(image.sprite ? image.sprite.name : "-")} color {color} " +
                    $"material {(image.material ? image.material.name + " / " + image.material.shader.name : "-")} target {image == copied.targetGraphic}");

                if (Saturation(color) > 0.25f)
                {
                    // The border: drawn in the jumpsuit orange.
                    image.color = new Color(jumpsuit.r, jumpsuit.g, jumpsuit.b, 1f);
                    if (image.sprite && GreyOf(image.sprite, false, out Sprite fill)) image.sprite = fill;
                    if (image == copied.targetGraphic) Backing(image);   // the game highlights this one
                }
                else
                {
                    // A frame: a coloured sprite is greyed and tinted orange at its own brightness.
                    if (image.sprite && GreyOf(image.sprite, true, out Sprite grey))
                    {
                        image.sprite = grey;
                        image.color = new Color(jumpsuit.r * color.maxColorComponent,
                            jumpsuit.g * color.maxColorComponent, jumpsuit.b * color.maxColorComponent, 1f);
                    }
                }
            }

            // Opaque colour states, so the tint transition never turns the button translucent.
            if (copied.transition == Selectable.Transition.ColorTint)
            {
                ColorBlock block = copied.colors;
                block.normalColor = Opaque(block.normalColor);
                block.highlightedColor = Opaque(block.highlightedColor);
                block.pressedColor = Opaque(block.pressedColor);
                block.selectedColor = Opaque(block.selectedColor);
                copied.colors = block;
            }

            foreach (CanvasGroup group in copied.GetComponentsInChildren<CanvasGroup>(true))
            {
                Log.Info($"Allavo button: group {group.name} alpha {group.alpha}");
                group.alpha = 1f;
            }

            foreach (TextMeshProUGUI label in buttonLabels)
            {
                if (!label) continue;
                label.color = Color.white;
                label.characterSpacing = 6f;
                label.outlineColor = new Color32(60, 22, 4, 255);
                label.outlineWidth = 0.18f;
            }

            // The shine: a soft bright band drifting across the button, clipped by a mask on the
            // button's rect.
            RectTransform area = new GameObject("AllavoShine", typeof(RectTransform), typeof(RectMask2D)).GetComponent<RectTransform>();
            area.SetParent(copied.transform, false);
            Stretch(area, 4f);

            RawImage band = Picture("Band", area, Shine(), new Color(1f, 0.95f, 0.8f, 0.22f));
            band.rectTransform.anchorMin = new Vector2(0f, 0f);
            band.rectTransform.anchorMax = new Vector2(0f, 1f);      // full height ...
            band.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            band.rectTransform.sizeDelta = new Vector2(60f, 0f);     // ... 60 px wide

            // The spiral, anchored to the button's left edge.
            RawImage glyph = Picture("AllavoSpiral", copied.transform, Spiral(), jacketBlack);
            glyph.rectTransform.anchorMin = glyph.rectTransform.anchorMax = new Vector2(0f, 0.5f);
            glyph.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            AllavoButtonLook look = copied.gameObject.AddComponent<AllavoButtonLook>();
            look.spiral = glyph.rectTransform;
            look.band = band.rectTransform;
            look.area = area;
        }

        static Color Opaque(Color c) => new Color(c.r, c.g, c.b, 1f);

        // HSV saturation (0 grey up to 1 vivid): separates the game's orange from anything grey.
        static float Saturation(Color c)
        {
            float high = c.maxColorComponent, low = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
            return high > 0.01f ? (high - low) / high : 0f;    // black counts as grey
        }

        // A greyed copy of a game sprite: its brightness stretched to full, its hue stripped and its alpha
        // normalised by the median. With needsColour only coloured sprites are converted. Results are cached
        // (null included, so nothing is read back twice).
        static bool GreyOf(Sprite sprite, bool needsColour, out Sprite greyed)
        {
            var cache = needsColour ? grey : solidGrey;
            if (cache.TryGetValue(sprite, out greyed)) return greyed;
            greyed = null;
            try
            {
                var texture = sprite.texture;
                Rect rect = sprite.textureRect;             // this sprite's sub-rectangle of its texture (atlases)
                int x0 = Mathf.FloorToInt(rect.x), y0 = Mathf.FloorToInt(rect.y);
                int width = Mathf.Max(1, Mathf.RoundToInt(rect.width)), height = Mathf.Max(1, Mathf.RoundToInt(rect.height));
                // Sprite textures are not always readable, so the region is copied out through a blit.
                var temp = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
                var previous = RenderTexture.active;
                Graphics.Blit(texture, temp);
                RenderTexture.active = temp;
                var copy = new Texture2D(width, height, TextureFormat.RGBA32, false) { name = sprite.name + "Grey", wrapMode = TextureWrapMode.Clamp };
                copy.ReadPixels(new Rect(x0, y0, width, height), 0, 0);
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(temp);

                // ("Brightness" = maxColorComponent: a pure red key must still count as a key.)
                Color[] pixels = copy.GetPixels();
                float saturation = 0f, weight = 0f, peak = 0;
                foreach (Color pixel in pixels)
                {
                    saturation += Saturation(pixel) * pixel.a;
                    weight += pixel.a;
                    peak = Mathf.Max(peak, pixel.maxColorComponent * (pixel.a > 0.5f ? 1f : 0f));
                }
                if (weight < 1f || needsColour && saturation / weight < 0.25f || peak < 0.01f)
                {
                    Destroy(copy); cache[sprite] = null; return false;
                }

                // Peaks are stretched to full brightness and the hue stripped; alpha is normalised by the
                // median of the visible pixels so anti-aliased edges stay soft.
                var levels = new List<float>();
                foreach (Color pixel in pixels) if (pixel.a > 0.1f) levels.Add(pixel.a);
                levels.Sort();
                float typical = levels.Count > 0 ? Mathf.Max(0.05f, levels[levels.Count / 2]) : 1f;
                for (int i = 0; i < pixels.Length; i++)
                {
                    float level = Mathf.Clamp01(pixels[i].maxColorComponent / peak);
                    pixels[i] = new Color(level, level, level, Mathf.Clamp01(pixels[i].a / typical));
                }
                copy.SetPixels(pixels);
                copy.Apply();
                var pivot = new Vector2(sprite.pivot.x / sprite.rect.width, sprite.pivot.y / sprite.rect.height);
                greyed = Sprite.Create(copy, new Rect(0f, 0f, width, height), pivot, sprite.pixelsPerUnit, 0, SpriteMeshType.FullRect, sprite.border);
                greyed.name = copy.name;
            }
            catch (Exception error) { Log.Warning($"Allavo button: couldn't recolour {sprite.name}: {error.Message}"); greyed = null; }

            cache[sprite] = greyed;
            return greyed;
        }

        // A raw texture image under a parent
        static RawImage Picture(string name, Transform parent, Texture texture, Color color)
        {
            var image = new GameObject(name, typeof(RectTransform)).AddComponent<RawImage>();
            image.transform.SetParent(parent, false);
            image.texture = texture;
            image.color = color;
            image.raycastTarget = false;
            return image;
        }

        // A ring with a spiral arm winding out from the centre, drawn with soft edges.
        static Texture2D Spiral()
        {
            if (spiral) return spiral;
            const int size = 128;
            const float turns = 1.75f, end = 1.2222222f, aa = 1.5f / size;
            spiral = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = "AllavoSpiral", wrapMode = TextureWrapMode.Clamp };
            Color32[] pixels = new Color32[size * size];
            for (int row = 0; row < size; row++)
            {
                for (int col = 0; col < size; col++)
                {
                    float x = (col + 0.5f) / size * 2f - 1f, y = (row + 0.5f) / size * 2f - 1f;
                    float r = Mathf.Sqrt(x * x + y * y), theta = Mathf.Atan2(y, x);
                    if (theta < 0f) theta += Mathf.PI * 2f;

                    // The ring between radii 0.86 and 0.98.
                    float ring = Mathf.Min(Band(r, 0.86f, aa), 1f - Band(r, 0.98f, aa));
                    float arm = 0f;

                    // The arm r = 0.72 * arch, where arch runs from 0 to its end over the turns, widening as it goes.
                    for (int n = 0; n < Mathf.CeilToInt(end * turns) + 1; n++)
                    {
                        float arch = (theta + Mathf.PI * 2f * n) / (Mathf.PI * 2f * turns);
                        if (arch > end) break;
                        float width = Mathf.Lerp(0.025f, 0.075f, Mathf.Clamp01(arch));
                        float distance = Mathf.Abs(r - 0.72f * arch);
                        arm = Mathf.Max(arm, 1f - Mathf.Clamp01((distance - width) / aa));
                    }

                    float alpha = Mathf.Clamp01(Mathf.Max(ring, arm));
                    pixels[row * size + col] = new Color32(255, 255, 255, (byte)(alpha * 255));
                }
            }
            spiral.SetPixels32(pixels);
            spiral.Apply();
            return spiral;
        }

        // Coverage of an edge for a point at distance r: 0 inside it, 1 outside, soft over the aa width.
        static float Band(float r, float edge, float aa) => Mathf.Clamp01((r - edge) / aa + 0.5f);

        // A horizontal white band, opaque in the middle and fading out to both sides.
        static Texture2D Shine()
        {
            if (shine) return shine;
            shine = new Texture2D(64, 1, TextureFormat.RGBA32, false) { name = "AllavoShine", wrapMode = TextureWrapMode.Clamp };
            Color32[] pixels = new Color32[64];
            for (int x = 0; x < 64; x++)
            {
                float level = Mathf.Sin((x + 0.5f) / 64f * Mathf.PI);
                pixels[x] = new Color32(255, 255, 255, (byte)(level * level * level * 255));
            }
            shine.SetPixels32(pixels);
            shine.Apply();
            return shine;
        }

        // ---------------- Frame and icon ------------------------------------------------------

        // Writes a field that has no public setter, when it exists with the value's exact type.
        static void SetField(object target, string name, object value)
        {
            FieldInfo field = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null && field.FieldType == value.GetType()) field.SetValue(target, value);
        }

        // Collects the copy's glyph parts (the child holding the key-icon label, or any child named
        // "Glyph", as long as it carries no other text) and mirrors them so they sit at the other end.
        void GlyphParts(Transform copy)
        {
            glyphParts.Clear();
            foreach (Transform child in copy)
            {
                if (glyphLabel && glyphLabel.transform.IsChildOf(child) || child.name.Contains("Glyph"))
                {
                    bool others = false;
                    foreach (TextMeshProUGUI text in child.GetComponentsInChildren<TextMeshProUGUI>(true)) others |= text != glyphLabel;
                    if (!others) glyphParts.Add(child.gameObject);
                }
            }
            if (glyphLabel && glyphParts.Count == 0) glyphParts.Add(glyphLabel.gameObject);

            foreach (GameObject part in glyphParts)
            {
                var moved = (RectTransform)part.transform;
                if (glyphLabel && glyphLabel.transform.IsChildOf(moved))
                {
                    glyphHolder = moved;
                    glyphBaseX = moved.anchoredPosition.x;
                }
                Log.Info($"Allavo button: glyph part {part.name} anchors {moved.anchorMin}-{moved.anchorMax} pivot {moved.pivot} at {moved.anchoredPosition} size {moved.sizeDelta}");

                // Mirrored horizontally: anchors, pivot and position.
                (part.GetComponent<LayoutElement>() ?? part.AddComponent<LayoutElement>()).ignoreLayout = true;
                Vector2 anchorMin = moved.anchorMin, anchorMax = moved.anchorMax;
                moved.anchorMin = new Vector2(1f - anchorMax.x, anchorMin.y);
                moved.anchorMax = new Vector2(1f - anchorMin.x, anchorMax.y);
                moved.pivot = new Vector2(1f - moved.pivot.x, moved.pivot.y);
                moved.anchoredPosition = new Vector2(-moved.anchoredPosition.x, moved.anchoredPosition.y);
            }
        }

        bool InGlyph(Transform part)
        {
            foreach (GameObject glyph in glyphParts) if (glyph && part.IsChildOf(glyph.transform)) return true;
            return false;
        }

        // Keeps our text on the labels and shows the pad's glyph for the action while a pad is in use
        // (looked up at most once a second).
        void SetLabel()
        {
            if (buttonLabels == null) return;
            foreach (TextMeshProUGUI label in buttonLabels) if (label && label.gameObject.activeSelf && label.text != buttonText) label.text = buttonText;

            MPEventSystem events = AllavoPad.PadEventSystem();
            if (events && Time.unscaledTime - padGlyphAt > 1f)
            {
                padGlyphAt = Time.unscaledTime;
                string padAction = PadActionName();
                padGlyph = padAction != null ? AllavoPad.Glyph(events, padAction, Rewired.AxisRange.Full) : null;
            }
            bool pad = events && padGlyph != null;

            foreach (GameObject part in glyphParts) if (part && part.activeSelf != pad) part.SetActive(pad);

            if (glyphLabel && pad && glyphLabel.text != padGlyph) { glyphLabel.text = padGlyph; glyphPlaced = false; }
            if (pad && !glyphPlaced) PlaceGlyph();                  // the icon changed
        }

        // Shifts the glyph holder so the first character of the mirrored label lands where it was meant to.
        void PlaceGlyph()
        {
            if (!glyphHolder || !glyphLabel) return;
            glyphLabel.ForceMeshUpdate();
            TMP_TextInfo info = glyphLabel.textInfo;
            if (info == null || info.characterCount == 0) return;
            TMP_CharacterInfo character = info.characterInfo[0];
            Vector3 local = glyphLabel.transform.TransformPoint((character.bottomLeft + character.topRight) * 0.5f);
            float fromCenter = glyphHolder.InverseTransformPoint(local).x * glyphHolder.localScale.x;
            glyphHolder.anchoredPosition = new Vector2(-glyphBaseX - 2f * fromCenter, glyphHolder.anchoredPosition.y);
            glyphPlaced = true;
        }

        // The selected character's body name, or null when the button (and the overlay) should not show.
        string Chosen()
        {
            SurvivorDef def = controller ? controller.currentSurvivorDef : null;
            string character = def && def.bodyPrefab ? def.bodyPrefab.name : null;
            return character != null && Allavo.characters.Contains(character) ? character : null;
        }

        void SetOpen(bool value)
        {
            bool wasOpen = panel;
            open = value;
            if (panel) Destroy(panel.gameObject);
            panel = null;
            shown = null;
            if (open && Chosen() != null)
            {
                Rebuild(Chosen());
                if (!wasOpen) Mute();                       // only when it was not already open
            }
            else if (wasOpen)
            {
                Unmute();
            }
        }

        // Keeps our copy beside the game's button (right of it, a gap apart) and the backing right under it.
        void PlaceButton(MPButton ready)
        {
            RectTransform source = (RectTransform)ready.transform;
            RectTransform ours = (RectTransform)button.transform;
            if (ours.parent != source.parent) ours.SetParent(source.parent, false);
            ours.anchorMin = source.anchorMin;
            ours.anchorMax = source.anchorMax;
            ours.pivot = source.pivot;
            ours.sizeDelta = source.sizeDelta;
            ours.localScale = source.localScale;
            ours.anchoredPosition = source.anchoredPosition + new Vector2(source.rect.width + buttonGap, 0f);

            if (backing)
            {
                RectTransform back = backing.rectTransform;
                if (back.parent != ours.parent) back.SetParent(ours.parent, false);
                if (back.GetSiblingIndex() != ours.GetSiblingIndex() - 1) back.SetSiblingIndex(ours.GetSiblingIndex());
                back.anchorMin = ours.anchorMin;
                back.anchorMax = ours.anchorMax;
                back.pivot = ours.pivot;
                back.sizeDelta = ours.sizeDelta;
                back.localScale = ours.localScale;
                back.anchoredPosition = ours.anchoredPosition;
            }
            SetLabel();
        }

        // Each character's colour; anything else gets the default orange.
        static Color ColorOf(string character)
        {
            switch (character)
            {
                case "NarutoShippudenBody": return new Color(1f, 0.55f, 0.1f);
                case "NarutoSageBody": return new Color(0.9f, 0.25f, 0.15f);
                case "SasukeShippudenBody": return new Color(0.3f, 0.6f, 1f);
                case "SasukeMangekyouBody": return new Color(0.6f, 0.35f, 0.9f);
                case "MinatoBody": return new Color(1f, 0.85f, 0.25f);
                case "NarutoSixPathsBody": return new Color(1f, 0.72f, 0.05f);
                case "SasukeRinneganBody": return new Color(0.72f, 0.5f, 1f);
                case "HakuBody": return new Color(0.55f, 0.9f, 1f);
                case "ZabuzaBody": return new Color(0.66f, 0.74f, 0.86f);
                default: return orange;
            }
        }

        // ---------------- Layout ------------------------------------------------------------

        // The character's released partners: those with a bond first, then those without one yet.
        static List<(string, bool)> PartnersOf(string character)
        {
            var bonded = new List<(string, bool)>();
            var pending = new List<(string, bool)>();
            foreach (string partner in Allavo.characters)
            {
                if (partner == character) continue;
                bool released = Array.IndexOf(Allavo.released, partner) >= 0;
                if (released && AllavoBook.Of(character, partner) != null) bonded.Add((partner, true));
                else if (released) pending.Add((partner, false));
            }
            bonded.AddRange(pending);
            return bonded;
        }

        // Builds the help window over the whole screen.
        void Rebuild(string character)
        {
            if (panel) Destroy(panel.gameObject);
            shown = character;
            rows.Clear();

            // Above every other canvas in the screen root.
            OnTop();
            Color tint = ColorOf(character);

            panel = Box("AllavoHelp", holder, new Color(0f, 0f, 0f, 0.78f));
            Stretch(panel, 0f);

            MPButton backdrop = panel.gameObject.AddComponent<MPButton>();
            SetField(backdrop, "allowAllEventSystems", true);
            backdrop.transition = Selectable.Transition.None;
            backdrop.navigation = new Navigation { mode = Navigation.Mode.None }; // takes no part in any navigation
            backdrop.onClick.AddListener(() => SetOpen(false));     // clicking outside the window closes it

            // The frame follows the reference canvas's scale ...
            RectTransform frame = new GameObject("Frame", typeof(RectTransform)).GetComponent<RectTransform>();
            frame.SetParent(panel, false);
            frame.pivot = frame.anchorMax = frame.anchorMin = new Vector2(0.5f, 0.5f);
            frame.sizeDelta = new Vector2(referenceWidth, referenceHeight);
            frame.localScale = overlayRect.localScale;
            helpFrame = frame;

            // ... and the window is a box of fixed size centred inside it, with a tinted edge.
            RectTransform frameEdge = Rounded("Edge", frame, new Color(tint.r, tint.g, tint.b, 0.45f), 18f);
            frameEdge.pivot = frameEdge.anchorMax = frameEdge.anchorMin = new Vector2(0.5f, 0.5f);
            frameEdge.sizeDelta = new Vector2(panelWidth + 4f, panelHeight + 4f);

            RectTransform listing = Rounded("Window", frame, windowColor, roundedTexels);
            listing.pivot = listing.anchorMax = listing.anchorMin = new Vector2(0.5f, 0.5f);
            listing.sizeDelta = new Vector2(panelWidth, panelHeight);
            listing.GetComponent<Image>().raycastTarget = true;

            // A fade in the character's colour behind the header, and a line under it
            Place(Picture("Band", listing, Fade(), new Color(tint.r, tint.g, tint.b, 0.2f)).rectTransform, 0f, 0f, panelWidth, headerHeight);
            Place(Box("Line", listing, new Color(tint.r, tint.g, tint.b, 0.35f)), pad, headerHeight - 1f, panelWidth - pad * 2f, 2f);

            // A faint spiral clipped to the header, and the chosen character's portrait ...
            RectTransform headerClip = new GameObject("HeaderClip", typeof(RectTransform), typeof(RectMask2D)).GetComponent<RectTransform>();
            headerClip.SetParent(listing, false);
            Place(headerClip, roundedTexels, 0f, panelWidth - roundedTexels * 2f, headerHeight - 1f);
            Place(Picture("Spiral", headerClip, Spiral(), new Color(tint.r, tint.g, tint.b, 0.07f)).rectTransform, 1210f, -40f, 190f, 190f);
            Portrait(listing, character, 28f, 20f, 72f, false);

            // ... a little "ALLAVO" badge ...
            TextMeshProUGUI badge = Label("Allavo", listing, buttonText, 17f, tint);
            badge.fontStyle = FontStyles.Bold;
            badge.characterSpacing = 14f;
            Place(badge.rectTransform, 120f, 18f, roundedTexels * 25f, pad);

            // ... the character's name (big) ...
            TextMeshProUGUI title = Label("Title", listing, NameOf(character), 40f, Color.white);
            title.fontStyle = FontStyles.Bold;
            Place(title.rectTransform, 120f, 38f, 1252f, 46f);

            // ... what the list below is ...
            Place(Label("Subtitle", listing, AllavoBook.Pick(
                "Lazos con otros shinobi · juega con otra persona que lleve a uno de ellos",
                "Bonds with other shinobi · play with another person who picks one of them"),
                17f, dimText).rectTransform, 121f, 82f, 1252f, pad);

            // ... and the close X.
            RectTransform closeRect = Rounded("Close", listing, Color.white, 12f);
            Place(closeRect, panelWidth - 72f, 30f, roundedTexels * 3, roundedTexels * 3);
            MPButton closeButton = closeRect.gameObject.AddComponent<MPButton>();
            SetField(closeButton, "allowAllEventSystems", true);
            closeButton.targetGraphic = closeRect.gameObject.GetComponent<Image>();
            ColorBlock closeColors = closeButton.colors;
            closeColors.normalColor = new Color(0.17f, 0.155f, 0.165f, 1f);
            closeColors.selectedColor = closeColors.normalColor;               // a pad cursor resting here shows no own highlight colour
            closeColors.highlightedColor = new Color(tint.r * 0.85f, tint.g * 0.85f, tint.b * 0.85f, 1f);
            closeColors.pressedColor = new Color(tint.r * 0.6f, tint.g * 0.6f, tint.b * 0.6f, 1f);
            closeButton.colors = closeColors;
            closeButton.onClick.AddListener(() => SetOpen(false));
            closeButton.navigation = new Navigation { mode = Navigation.Mode.None };
            this.closeButton = closeButton;                         // the pad's fallback foothold while the panel is open
            TextMeshProUGUI closeLabel = Label("X", closeRect, "X", pad, Color.white, TextAlignmentOptions.Center);
            closeLabel.fontStyle = FontStyles.Bold;
            Stretch(closeLabel.rectTransform, 0f);

            // Body: a list on the left (built by BuildList) and the details on the right.
            float top = headerHeight + 16f;
            float height = panelHeight - top - pad;
            BuildList(listing, character, top, height);

            detail = Rounded("Detail", listing, paneColor, 12f);
            Place(detail, 480f, top, 1056f, height);

            picked.TryGetValue(character, out string last); // the partner shown last time for this character
            Row first = rows.Find(row => row.partner == last) ?? (rows.Count > 0 ? rows[0] : null);
            selected = null;
            if (first != null) Select(first.partner);

            // The pad's foothold: the selected row (or the close button).
            if (padSystem) padSystem.SetSelectedGameObject(FocusButton().gameObject);

            SetLayer(panel);
        }

        // The partner column: a heading and bond count over a scrolling list of rows.
        void BuildList(RectTransform window, string character, float top, float height)
        {
            RectTransform list = Rounded("List", window, paneColor, 12f);
            Place(list, pad, top, listWidth, height);

            var partners = PartnersOf(character);
            int unlockedCount = partners.FindAll(p => p.Item2).Count;

            TextMeshProUGUI heading = Label("Heading", list, AllavoBook.Pick("COMPAÑEROS", "PARTNERS"), 15f, dimText);
            heading.fontStyle = FontStyles.Bold;
            heading.characterSpacing = 6f;
            Place(heading.rectTransform, pad - 4f, 14f, 240f, 22f);
            Place(Label("Count", list, AllavoBook.Pick($"{unlockedCount} con lazo", $"{unlockedCount} bonded"),
                15f, dimText, TextAlignmentOptions.Right).rectTransform,
                listWidth - 220f, 14f, 200f, 22f);

            listViewport = new GameObject("Viewport", typeof(RectTransform)).GetComponent<RectTransform>();
            listViewport.SetParent(list, false);
            Place(listViewport, buttonGap, 46f, 420f, height - 56f);
            listViewport.gameObject.AddComponent<RectMask2D>();
            listViewport.gameObject.AddComponent<Image>().color = Color.clear;

            listContent = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
            listContent.SetParent(listViewport, false);
            listContent.anchorMin = new Vector2(0f, 1f);
            listContent.anchorMax = new Vector2(1f, 1f);
            listContent.pivot = new Vector2(0.5f, 1f);
            listContent.anchoredPosition = Vector2.zero;
            listContent.sizeDelta = new Vector2(0f, Mathf.Max(0f, partners.Count * 82f - 8f));

            ScrollRect scroll = listViewport.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = listViewport;
            scroll.content = listContent;
            scroll.horizontal = false;
            scroll.vertical = true;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.inertia = false;
            scroll.scrollSensitivity = 40f;

            for (int i = 0; i < partners.Count; i++) rows.Add(BuildRow(partners[i].Item1, i, partners[i].Item2, character));
            for (int i = 0; i < rows.Count; i++) // explicit up/down navigation along the list
            {
                rows[i].button.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = i > 0 ? rows[i - 1].button : null,
                    selectOnDown = i < rows.Count - 1 ? rows[i + 1].button : null,
                };
            }
        }

        Row BuildRow(string partner, int index, bool bond, string character)
        {
            Row row = new Row { partner = partner, index = index, bond = bond };
            float width = listWidth - 20f;

            RectTransform card = Rounded("Row " + partner, listContent, rowColor, buttonGap);
            Place(card, 0f, index * 82f, width, rowHeight);
            row.back = card.GetComponent<Image>();
            row.back.raycastTarget = true;                  // the whole card is the button's target
            row.button = card.gameObject.AddComponent<MPButton>();
            SetField(row.button, "allowAllEventSystems", true);
            row.button.transition = Selectable.Transition.None; // tint and bar are ours
            row.button.targetGraphic = row.back;
            row.button.onClick.AddListener(() => Select(partner));
            AllavoRow actions = card.gameObject.AddComponent<AllavoRow>();
            actions.selected = () => Select(partner);
            actions.hover = on => { row.hovered = on; Highlight(row); };

            Color tint = ColorOf(partner);
            RectTransform accent = Rounded("Bar", card, tint, 3f);   // bar marks the shown pair
            Place(accent, 0f, 12f, 5f, rowHeight - 24f);
            row.bar = accent.gameObject;

            float beside = 82f;
            Portrait(card, partner, 14f, buttonGap, rowPortrait, !bond);

            TextMeshProUGUI name = Label("Name", card, NameOf(partner), 22f, bond ? Color.white : dimText);
            name.fontStyle = FontStyles.Bold;
            name.enableAutoSizing = true;
            name.fontSizeMin = roundedTexels;
            name.fontSizeMax = 22f;
            name.enableWordWrapping = false;
            Place(name.rectTransform, beside, 13f, width - beside - 14f, 28f);

            // The bond's name when it exists, a "bond coming soon" line otherwise.
            AllavoBook.Bond pair = bond ? AllavoBook.Of(character, partner) : null;
            string passive = pair != null ? pair.name.Now : AllavoBook.Pick("Lazo próximamente", "Bond coming soon");

            TextMeshProUGUI prompt = Label("Bond", card, passive, roundedTexels, pair != null
                ? Color.Lerp(tint, Color.white, 0.25f) : new Color(dimText.r, dimText.g, dimText.b, 0.8f));
            prompt.fontStyle = FontStyles.Italic;
            prompt.enableWordWrapping = false;
            prompt.overflowMode = TextOverflowModes.Ellipsis;
            Place(prompt.rectTransform, beside, 44f, width - beside - 14f, 22f);

            Highlight(row);
            return row;
        }

        // A row's tint: a faint wash in the partner's colour while it is shown, the hover fill under the
        // cursor, the plain row fill otherwise.
        void Highlight(Row row)
        {
            if (row == null || !row.back) return;
            bool active = row.partner == selected;
            Color bond = ColorOf(row.partner);
            row.back.color = active ? Color.Lerp(rowColor, bond, 0.16f) : row.hovered ? rowHover : rowColor;
            if (row.bar) row.bar.SetActive(active);
        }

        // Shows a partner's bond in the detail pane
        void Select(string partner)
        {
            if (partner == null || partner == selected || !detail || shown == null) return;
            selected = partner;
            picked[shown] = partner;
            foreach (Row row in rows) Highlight(row);
            Row active = rows.Find(row => row.partner == partner);
            if (active != null) InView(active);
            ShowBond(shown, partner);
            SetLayer(detail);
        }

        // Scrolls just enough for a row to be on screen entirely
        void InView(Row row)
        {
            if (!listViewport || !listContent) return;
            float top = row.index * 82f, bottom = top + rowHeight;
            float view = listViewport.rect.height;
            float scroll = listContent.anchoredPosition.y;
            if (top < scroll) scroll = top;
            else if (bottom > scroll + view) scroll = bottom - view;
            listContent.anchoredPosition = new Vector2(0f, Mathf.Clamp(scroll, 0f, Mathf.Max(0f, listContent.sizeDelta.y - view)));
        }

        // The selected row's button, or the close button when there is none.
        MPButton FocusButton()
        {
            Row row = rows.Find(candidate => candidate.partner == selected);
            return row != null && row.button ? row.button : closeButton;
        }

        // The pair's header, both halves of the passive and the combined technique.
        void ShowBond(string character, string partner)
        {
            foreach (Transform child in detail.Cast<Transform>().ToArray()) Destroy(child.gameObject);

            float width = detail.rect.width > 1f ? detail.rect.width : 1056f;
            float bottom = detail.rect.height > 1f ? detail.rect.height : 728f;
            Color mine = ColorOf(character), theirs = ColorOf(partner);
            AllavoBook.Bond bond = Array.IndexOf(Allavo.released, partner) >= 0 ? AllavoBook.Of(character, partner) : null;

            // The two characters' colours meet in the middle ...
            Place(Picture("Left", detail, Fade(), new Color(mine.r, mine.g, mine.b, 0.18f)).rectTransform, 0f, 0f, width * 0.6f, 178f);
            RawImage fadeRight = Picture("Right", detail, Fade(), new Color(theirs.r, theirs.g, theirs.b, 0.18f));
            fadeRight.uvRect = new Rect(1f, 0f, -1f, 1f);
            Place(fadeRight.rectTransform, width * 0.4f, 0f, width * 0.6f, 178f);

            // ... and their portraits sit either side of the bond's name
            Portrait(detail, character, 36f, 30f, 116f, false);
            Portrait(detail, partner, width - 36f - 116f, 30f, 116f, bond == null);

            float gutter = 176f;          // name gets the area between the portraits
            TextMeshProUGUI yours = Label("BondName", detail, bond != null ? bond.name.Now : AllavoBook.Pick("Lazo próximamente", "Bond coming soon"), 40f, bond != null ? Color.white : dimText, TextAlignmentOptions.Center);
            yours.fontStyle = FontStyles.Bold;
            yours.enableAutoSizing = true;
            yours.fontSizeMin = 26f;
            yours.fontSizeMax = 40f;
            yours.enableWordWrapping = false;
            Place(yours.rectTransform, gutter, 46f, width - gutter * 2f, 52f);

            // Who brings it together: the pair in their colours.
            string pair = "<color=#" + ColorUtility.ToHtmlStringRGB(mine) + ">" + NameOf(character)
                + "</color>  <color=#8C8785>×</color>  <color=#" + ColorUtility.ToHtmlStringRGB(theirs) + ">" + NameOf(partner) + "</color>";
            TextMeshProUGUI pairLabel = Label("Pair", detail, pair, 20f, textColor, TextAlignmentOptions.Center);
            pairLabel.fontStyle = FontStyles.Bold;
            Place(pairLabel.rectTransform, gutter, 104f, width - gutter * 2f, 28f);

            if (bond == null)
            {
                RectTransform soon = Rounded("Soon", detail, cardColor, 12f);
                Place(soon, 32f, 218f, width - 64f, 170f);
                TextMeshProUGUI text = Label("Text", soon, AllavoBook.Pick(
                    "Su lazo llegará en una próxima actualización.\n<size=70%><color=#8C8785>Pasiva y combinada nuevas para esta pareja.</color></size>",
                    "Their bond comes in a future update.\n<size=70%><color=#8C8785>A new passive and combined technique for this pair.</color></size>"),
                    pad, textColor, TextAlignmentOptions.Center);
                text.fontStyle = FontStyles.Italic;
                Stretch(text.rectTransform, 20f);
                return;
            }

            float y = 196f;
            TextMeshProUGUI passiveLabel = Label("PassiveLabel", detail, AllavoBook.Pick(
                "<color=#F2A040><b>PASIVA</b></color>  <color=#8C8785>· mientras los dos estéis vivos</color>",
                "<color=#F2A040><b>PASSIVE</b></color>  <color=#8C8785>· while both of you are alive</color>"),
                18f, textColor);
            passiveLabel.characterSpacing = 1f;
            Place(passiveLabel.rectTransform, 34f, y, width - 68f, 26f);
            y += 34f;

            float half = (width - 64f - roundedTexels) * 0.5f;
            Half(detail, 32f, y, half, 196f, character, bond.Half(character).Now);
            Half(detail, 32f + half + roundedTexels, y, half, 196f, partner, bond.Half(partner).Now);
            y += 218f;

            string key = AllavoPad.Label(AllavoPlugin.comboKey.Value.MainKey.ToString(), false);
            string keyMark = "<space=0.4em><mark=#F2A04055 padding=\"35,35,0,0\"><b>" + key + "</b></mark><space=0.4em>";
            TextMeshProUGUI combo = Label("ComboLabel", detail, AllavoBook.Pick(
                "<color=#F2A040><b>COMBINADA</b></color>  <color=#8C8785>· pulsad" + keyMark + "a la vez (menos de 1 s), a 30 m o menos, sin transformaros; una vez por fase</color>",
                "<color=#F2A040><b>COMBINED</b></color>  <color=#8C8785>· both press" + keyMark + "together (within 1 s), within 30 m, untransformed; once per stage</color>"),
                18f, textColor);
            combo.characterSpacing = 1f;
            Place(combo.rectTransform, 34f, y, width - 68f, 26f);
            y += 34f;

            RectTransform box = Rounded("Combo", detail, cardColor, 12f);
            float height = bottom - y - 28f;
            Place(box, 32f, y, width - 64f, height);
            Place(Box("EdgeA", box, mine), 14f, 0f, (width - 64f) * 0.5f - 14f, 3f);
            Place(Box("EdgeB", box, theirs), (width - 64f) * 0.5f, 0f, (width - 64f) * 0.5f - 14f, 3f);

            if (bond.combo == null)
            {
                TextMeshProUGUI soon = Label("Soon", box, AllavoBook.Pick("Próximamente", "Coming soon"), pad, dimText, TextAlignmentOptions.Center);
                soon.fontStyle = FontStyles.Italic;
                Stretch(soon.rectTransform, 20f);
                return;
            }

            TextMeshProUGUI next = Label("Name", box, bond.comboName.Now, 28f, Color.white);
            next.fontStyle = FontStyles.Bold;
            next.enableAutoSizing = true;
            next.fontSizeMin = 20f;
            next.fontSizeMax = 28f;
            Place(next.rectTransform, pad, 18f, width - 64f - 48f, 36f);

            TextMeshProUGUI label = Label("Text", box, bond.combo.Now, 18f, textColor, TextAlignmentOptions.TopLeft);
            label.enableAutoSizing = true;
            label.fontSizeMin = 14f;
            label.fontSizeMax = 21f;
            label.lineSpacing = 4f;
            Place(label.rectTransform, pad, 62f, width - 64f - 48f, height - 62f - 18f);
        }

        // One character's half of the passive: a card with a colour bar, portrait, name and text.
        void Half(RectTransform parent, float x, float y, float width, float height, string character, string text)
        {
            Color colour = ColorOf(character);
            RectTransform box = Rounded("Half " + character, parent, cardColor, 12f);
            Place(box, x, y, width, height);
            Place(Rounded("Bar", box, colour, 3f), 0f, 14f, 5f, height - 28f);
            Portrait(box, character, 18f, roundedTexels, 46f, false);

            TextMeshProUGUI name = Label("Name", box, NameOf(character), 21f,
                Color.Lerp(colour, Color.white, 0.3f));
            name.fontStyle = FontStyles.Bold;
            name.enableAutoSizing = true;
            name.fontSizeMin = 15f;
            name.fontSizeMax = 21;
            name.enableWordWrapping = false;
            Place(name.rectTransform, 76f, 26f, width - 76f - roundedTexels, 28f);

            TextMeshProUGUI mine = Label("Text", box, text, 17f, textColor, TextAlignmentOptions.TopLeft);
            mine.enableAutoSizing = true;
            mine.fontSizeMin = 13f;
            mine.fontSizeMax = 20f;
            mine.lineSpacing = 2f;
            Place(mine.rectTransform, 20f, rowHeight, width - 40f, height - rowHeight - 14f);
        }

        // ---------------- Helpers -----------------------------------------------------------

        // Gives the holder its own canvas sorted above every other canvas of the screen root, with a
        // raycaster of the root's type so clicks reach the panel.
        void OnTop()
        {
            Canvas screen = holder.parent ? holder.parent.GetComponentInParent<Canvas>() : null;
            if (!screen) return;
            screen = screen.rootCanvas;
            Canvas canvas = holder.GetComponent<Canvas>();
            int hold = screen.sortingOrder;
            foreach (Canvas other in screen.GetComponentsInChildren<Canvas>(true))
                if (other != canvas && other.overrideSorting && other.sortingLayerID == screen.sortingLayerID)
                    hold = Mathf.Max(hold, other.sortingOrder);
            if (!canvas)
            {
                canvas = holder.gameObject.AddComponent<Canvas>();
                var raycaster = screen.GetComponent<BaseRaycaster>();
                holder.gameObject.AddComponent(raycaster ? raycaster.GetType() : typeof(GraphicRaycaster));
            }
            canvas.overrideSorting = true;
            canvas.sortingLayerID = screen.sortingLayerID;
            canvas.sortingOrder = hold + 1;

            if (!loggedCanvases)
            {
                loggedCanvases = true;
                Log.Info($"Allavo help: sorting order {canvas.sortingOrder} in {screen.name}");
                foreach (Canvas overlay in UnityEngine.Object.FindObjectsOfType<Canvas>())
                    if (overlay.isRootCanvas || overlay.overrideSorting)
                        Log.Info($"Allavo help: canvas {overlay.name} root {overlay.isRootCanvas} layer {overlay.sortingLayerName} order {overlay.sortingOrder}");
            }
        }

        void SetLayer(Transform root)
        {
            if (!root || !holder) return;
            foreach (Transform node in root.GetComponentsInChildren<Transform>(true)) node.gameObject.layer = holder.gameObject.layer;
        }

        // The character's portrait icon in a rounded frame of its colour (grey and dimmed when locked).
        void Portrait(RectTransform parent, string character, float x, float y, float size, bool locked)
        {
            Color colour = ColorOf(character);
            RectTransform frame = Rounded("Portrait", parent, locked ? new Color(0.3f, 0.29f, 0.29f, 1f) : colour, size * 0.2f);
            Place(frame, x, y, size, size);
            RectTransform clip = Rounded("Back", frame, new Color(0.05f, 0.04f, 0.045f, 1f), size * 0.17f);
            Stretch(clip, Mathf.Max(2f, size * 0.035f));
            clip.gameObject.AddComponent<Mask>().showMaskGraphic = true;
            Texture icon = PortraitOf(character);
            if (icon) Stretch(Picture("Icon", clip, icon, locked ? new Color(0.5f, 0.5f, 0.5f, 1f) : Color.white).rectTransform, 0f);
        }

        // The survivor's body prefab's CharacterBody.
        static CharacterBody BodyOf(string character)
        {
            GameObject prefab = BodyCatalog.FindBodyPrefab(character);
            return prefab ? prefab.GetComponent<CharacterBody>() : null;
        }

        // The body's localized name, a fallback name when there is none, or the id itself.
        static string NameOf(string character)
        {
            CharacterBody body = BodyOf(character);
            string name = body ? Language.GetString(body.baseNameToken) : null;
            if (string.IsNullOrEmpty(name) || name == body.baseNameToken) AllavoBook.fallbackNames.TryGetValue(character, out name);
            return name != null ? name : character;
        }

        static Texture PortraitOf(string character)
        {
            CharacterBody body = BodyOf(character);
            return body ? body.portraitIcon : null;
        }

        static RectTransform Box(string name, Transform parent, Color color)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var image = go.AddComponent<Image>();
            image.color = color;
            return (RectTransform)go.transform;
        }

        // A rounded-corner card: a Box with the shared sliced sprite, its radius set through the
        // pixels-per-unit multiplier.
        static RectTransform Rounded(string name, Transform parent, Color color, float radius)
        {
            RectTransform rect = Box(name, parent, color);
            Image image = rect.GetComponent<Image>();
            image.sprite = RoundedSprite();
            image.type = Image.Type.Sliced;
            image.pixelsPerUnitMultiplier = roundedTexels / Mathf.Max(1f, radius);
            image.raycastTarget = false;
            return rect;
        }

        // The rounded card's sprite: opaque everywhere except its corners, cleared outside an
        // anti-aliased quarter circle.
        static Sprite RoundedSprite()
        {
            if (rounded) return rounded;
            const int size = 64, start = 16;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = "AllavoRounded", wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            Color32[] pixels = new Color32[size * size];
            for (int row = 0; row < size; row++)
            {
                for (int col = 0; col < size; col++)
                {
                    float x = col + 0.5f, y = row + 0.5f;
                    float cx = Mathf.Clamp(x, start, size - start), cy = Mathf.Clamp(y, start, size - start);
                    float radius = Mathf.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
                    float alpha = Mathf.Clamp01(roundedTexels - radius + 0.5f);
                    pixels[row * size + col] = new Color32(255, 255, 255, (byte)(alpha * 255));
                }
            }
            texture.SetPixels32(pixels);
            texture.Apply();
            rounded = Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(16, 16, 16, 16));
            rounded.name = "AllavoRounded";
            return rounded;
        }

        // A horizontal fade: quickly up from transparent at the left, then slowly down to the right.
        static Texture2D fade;
        static Texture2D Fade()
        {
            if (fade) return fade;
            fade = new Texture2D(256, 1, TextureFormat.RGBA32, false) { name = "AllavoFade", wrapMode = TextureWrapMode.Clamp };
            Color32[] pixels = new Color32[256];
            for (int x = 0; x < 256; x++)
            {
                float t = (x + 0.5f) / 256f;
                float level = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.05f)) * Mathf.Pow(1f - t, 1.6f);
                pixels[x] = new Color32(255, 255, 255, (byte)(level * 255));
            }
            fade.SetPixels32(pixels);
            fade.Apply();
            return fade;
        }

        TextMeshProUGUI Label(string name, Transform parent, string text, float size, Color color, TextAlignmentOptions alignment = TextAlignmentOptions.Left)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var label = go.AddComponent<TextMeshProUGUI>();
            if (font) label.font = font;
            label.text = text;
            label.fontSize = size;
            label.color = color;
            label.alignment = alignment;
            label.enableWordWrapping = true;
            label.raycastTarget = false;
            return label;
        }

        // Anchors the rect to its parent's top-left and places it by top-left offset
        static void Place(RectTransform rect, float x, float y, float width, float height)
        {
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(x, -y);
            rect.sizeDelta = new Vector2(width, height);
        }

        // Fills the parent except for a margin on each side
        static void Stretch(RectTransform rect, float inset)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(inset, inset);
            rect.offsetMax = new Vector2(-inset, -inset);
        }
    }
}
