/*
 * Adds a help panel to the character-select screen. A hook on the controller's Awake attaches one
 * AllavoLobby per controller. Start builds a full-screen holder under the root canvas and a fixed
 * 1920x1080 reference frame. Every LateUpdate scales that frame to the screen, clones the Ready
 * button into a ALLAVO button the first time Ready appears, places it beside Ready, reads pad
 * input and rebuilds the panel when the chosen survivor changes. SetOpen destroys and rebuilds the
 * panel through Rebuild, whose giver list and detail pane Select fills through ShowGift or
 * ShowBond; while it is open the stage's pad input events are disabled and the pad selection moves
 * into the panel, and both are given back on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Language = RoR2.Language;

namespace DravaRio
{
    /// <summary>
    /// The character-select help panel: the gift each allied shinobi gives,
    /// and the bonds of the survivor being picked. It opens from a ALLAVO
    /// button copied from the lobby's Ready button and placed beside it.
    /// </summary>
    public class AllavoLobby : MonoBehaviour
    {
        /// <summary>
        /// The same orange as the literal #F2A040 in the rich-text headings, so both kinds of
        /// heading match.
        /// </summary>
        const string orangeHex = "#F2A040";
        /// <summary>
        /// The size the whole panel is laid out at; LateUpdate scales it by the smaller of the two
        /// screen-to-reference ratios, so the layout keeps its proportions.
        /// </summary>
        const float referenceWidth = 1920f, referenceHeight = 1080f;
        /// <summary>
        /// Gap in reference units between Ready and the copy; BuildList also reuses the value as
        /// the viewport's left inset.
        /// </summary>
        const float buttonGap = 10f;
        const string buttonText = "ALLAVO";
        /// <summary>
        /// Corner size in texels of the generated rounded sprite and its slice border. Rounded
        /// divides it by the asked-for radius to get pixelsPerUnitMultiplier, so a radius of 8
        /// gives a multiplier of 16 / 8 = 2.
        /// </summary>
        const float roundedTexels = 16f;
        /// <summary>
        /// The fallback colour ColorOf returns for any body it does not list.
        /// </summary>
        static readonly Color orange = new Color(0.95f, 0.6f, 0.2f);
        /// <summary>
        /// The orange the copied button's images are printed in; grey images get it scaled by their
        /// own brightness.
        /// </summary>
        static readonly Color jumpsuit = new Color(1f, 0.52f, 0.1f);
        /// <summary>
        /// Tint of the spiral placed on the copied button.
        /// </summary>
        static readonly Color jacketBlack = new Color(0.1f, 0.05f, 0.03f, 0.9f);

        /// <summary>
        /// The panel's palette, from the darkest layer (the window) up through panes, rows and
        /// cards; rowHover is only used while the pointer is over a row that is not selected.
        /// </summary>
        static readonly Color windowColor = new Color(0.055f, 0.05f, 0.058f, 0.98f);
        static readonly Color paneColor = new Color(0.085f, 0.078f, 0.088f, 1f);
        static readonly Color rowColor = new Color(0.12f, 0.11f, 0.122f, 1f);
        static readonly Color rowHover = new Color(0.16f, 0.148f, 0.158f, 1f);
        static readonly Color cardColor = new Color(0.118f, 0.108f, 0.12f, 1f);
        /// <summary>
        /// The normal text colour; dimText marks secondary lines and entries with nothing to show
        /// yet.
        /// </summary>
        static readonly Color textColor = new Color(0.88f, 0.86f, 0.84f);
        static readonly Color dimText = new Color(0.55f, 0.53f, 0.52f);

        /// <summary>
        /// Cache for GreyOf when it needs colour, keyed by the source sprite. A null value records
        /// a refused sprite, so it is not read back from the GPU again.
        /// </summary>
        static readonly Dictionary<Sprite, Sprite> grey = new Dictionary<Sprite, Sprite>();
        /// <summary>
        /// Cache for GreyOf's solid mode, kept apart because the same sprite can be accepted in one
        /// mode and refused in the other.
        /// </summary>
        static readonly Dictionary<Sprite, Sprite> solidGrey = new Dictionary<Sprite, Sprite>();

        /// <summary>
        /// Must run once before the lobby is shown; every CharacterSelectController that wakes
        /// after that gets its own panel.
        /// </summary>
        internal static void Init()
        {
            On.RoR2.UI.CharacterSelectController.Awake += (orig, self) =>
            {
                // The controller's own Awake runs first. The GetComponent check keeps a second
                // hook or a repeated Awake from adding a second panel to the same controller.
                orig(self);
                if (!self.GetComponent<AllavoLobby>()) self.gameObject.AddComponent<AllavoLobby>();
            };
        }

        /// <summary>
        /// Builds only the empty holder and reference frame; the button is created later by
        /// LateUpdate, once a Ready button exists.
        /// </summary>
        void Start()
        {
            // The panel borrows the survivor-name label's font, so Label can use the lobby's
            // typeface; a null font leaves TextMeshPro's default.
            controller = GetComponent<CharacterSelectController>();
            font = controller && controller.survivorName ? controller.survivorName.font : null;
            var canvas = controller ? controller.GetComponentInParent<Canvas>() : null;
            // Parenting under the root canvas instead of this object keeps the panel out of the
            // lobby's nested layouts. Without a canvas it falls back to this object's own
            // transform.
            Transform root = canvas ? canvas.rootCanvas.transform : transform;

            holder = new GameObject("AllavoLobby", typeof(RectTransform)).GetComponent<RectTransform>();
            holder.SetParent(root, false);
            // The holder takes the root's layer so the same camera draws it; SetLayer later copies
            // this layer onto everything built under it.
            holder.gameObject.layer = root.gameObject.layer;
            Stretch(holder, 0f);
            // Last sibling draws over the rest of the root canvas; OnTop adds a sorting override
            // when the panel opens.
            holder.SetAsLastSibling();

            overlayRect = new GameObject("Frame", typeof(RectTransform)).GetComponent<RectTransform>();
            overlayRect.SetParent(holder, false);
            // Centred, fixed at reference size, and only ever scaled, never resized.
            overlayRect.anchorMin = overlayRect.anchorMax = overlayRect.pivot = new Vector2(0.5f, 0.5f);
            overlayRect.sizeDelta = new Vector2(referenceWidth, referenceHeight);

            // With no panel built yet this only sets open to false and clears shown; nothing is
            // muted or unmuted.
            SetOpen(false);
        }

        /// <summary>
        /// The holder, the button and its backing live outside this object's hierarchy, so they are
        /// destroyed by hand.
        /// </summary>
        void OnDestroy()
        {
            // Re-enables the stage events straight away instead of waiting for unmuteFrame, since
            // no LateUpdate will run again to reach it.
            foreach (var stage in mutedEvents) if (stage) stage.enabled = true;
            mutedEvents.Clear();

            if (holder) Destroy(holder.gameObject);
            if (button) Destroy(button.gameObject);
            if (backing) Destroy(backing.gameObject);
        }

        /// <summary>
        /// Runs each frame in a fixed order: scale, button, close-on-no-survivor, rebuild on
        /// change, placement, then pad input.
        /// </summary>
        void LateUpdate()
        {
            // If the holder is gone, the rest of the frame's work is skipped.
            if (!holder) return;

            // The panel is laid out at 1920x1080 and scaled to fit the screen.
            var area = holder.rect;
            // Example: a 2560x1440 holder gives min(1.333, 1.333) = 1.333; a 1280x1024 one gives
            // min(0.667, 0.948) = 0.667, fitting the width with space above and below.
            float scale = Mathf.Min(area.width / referenceWidth, area.height / referenceHeight);
            // The rect is zero before the first layout pass; the guard keeps the frame from
            // collapsing to scale 0.
            if (scale > 0f) overlayRect.localScale = Vector3.one * scale;
            // The open panel's frame sits under the panel, not under overlayRect, so it copies the
            // scale here each frame.
            if (helpFrame) helpFrame.localScale = overlayRect.localScale;

            string chosen = Chosen();
            var ready = ReadyButton();
            // The copy is made lazily. If CopyOf returns null, button stays null and it is tried
            // again next frame.
            if (!button && ready) button = CopyOf(ready);
            // The button shows only while a survivor is chosen and a Ready or Unready button is
            // visible; the backing follows it.
            if (button) button.gameObject.SetActive(chosen != null && ready);
            if (backing) backing.gameObject.SetActive(button && button.gameObject.activeSelf);

            // With no survivor, an open panel is closed and placement and pad input are skipped
            // for the frame.
            if (chosen == null)
            {
                if (open) SetOpen(false);
                return;
            }

            // The chosen survivor changed while the panel was open, so the panel is rebuilt for
            // the new one.
            if (open && chosen != shown) Rebuild(chosen);
            if (button && ready) PlaceButton(ready);
            // Input runs last, after the button has been placed and shown for this frame.
            PadInput();
        }

        /// <summary>The name of the pad action that opens the panel, if Rewired is ready.</summary>
        static string PadActionName()
        {
            // Looks up Rewired action id 6, the same id PadInput reads to toggle the panel, so the
            // glyph names the action that opens it. Null before Rewired is ready or if the id maps
            // to no action.
            var action = Rewired.ReInput.isReady ? Rewired.ReInput.mapping.GetAction(6) : null;
            return action?.name;
        }

        /// <summary>
        /// A sprite's pixels reduced to white, so that the button's tint
        /// colours them. Sprites with too little colour (or, for a solid
        /// print, nothing visible) are left alone.
        /// </summary>
        static bool GreyOf(Sprite sprite, bool needsColour, out Sprite greyed)
        {
            // Each mode has its own cache; see the fields above.
            var cache = needsColour ? grey : solidGrey;
            // A cached null converts to false, so a refused sprite returns false with greyed null,
            // while a cached sprite returns true.
            if (cache.TryGetValue(sprite, out greyed)) return greyed;
            greyed = null;

            try
            {
                Texture2D source = sprite.texture;
                var rect = sprite.textureRect;
                // The sprite's region in its atlas, rounded to whole texels and at least 1x1, so
                // ReadPixels always reads a valid area.
                int x = Mathf.FloorToInt(rect.x), y = Mathf.FloorToInt(rect.y);
                int width = Mathf.Max(1, Mathf.RoundToInt(rect.width));
                int height = Mathf.Max(1, Mathf.RoundToInt(rect.height));

                // Through an RGBA render texture: the source may not be readable.
                var targetTexture = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
                // The active render texture is saved and restored below, so whatever was bound
                // before is not disturbed.
                var previous = RenderTexture.active;
                // The whole source texture is copied; only the sprite's region is then read back.
                Graphics.Blit(source, targetTexture);
                RenderTexture.active = targetTexture;
                var pixels = new Texture2D(width, height, TextureFormat.RGBA32, false)
                {
                    name = sprite.name + "Grey",
                    wrapMode = TextureWrapMode.Clamp
                };
                // Reads the sprite's region of the render texture into the new texture's origin,
                // so the grey texture holds only this sprite.
                pixels.ReadPixels(new Rect(x, y, width, height), 0, 0);
                // The temporary texture is released once read, before the pixels are processed.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(targetTexture);

                // One flat array; the same array is rewritten in place and written back below.
                var colours = pixels.GetPixels();

                // How much colour there is, weighted by coverage, and the
                // brightest opaque pixel.
                float colourfulness = 0f, weight = 0f, brightest = 0f;
                // colourfulness and weight give an alpha-weighted mean saturation; brightest
                // counts only pixels over half alpha, so faint edges don't set the scale.
                foreach (var color in colours)
                {
                    colourfulness += Saturation(color) * color.a;
                    weight += color.a;
                    // A pixel with alpha 0.5 or less contributes 0 to brightest.
                    brightest = Mathf.Max(brightest, color.maxColorComponent * (color.a > 0.5f ? 1f : 0f));
                }
                // Refused when total alpha is less than one full pixel, when colour is needed and
                // mean saturation is under 0.25 (100 opaque pixels at saturation 0.2 give 20 / 100
                // = 0.2), or when no mostly opaque pixel is brighter than 0.01, which would make
                // the division below blow up.
                if (weight < 1f || (needsColour && colourfulness / weight < 0.25f) || brightest < 0.01f)
                {
                    Destroy(pixels);
                    // The refusal is cached, so the same sprite is not read back again.
                    cache[sprite] = null;
                    return false;
                }

                // Coverage is scaled against the median alpha of the visible pixels.
                var coverages = new List<float>();
                // Only pixels above 0.1 alpha count toward the median, so empty space does not
                // pull it down.
                foreach (var color in colours) if (color.a > 0.1f) coverages.Add(color.a);
                coverages.Sort();
                // Example: with a median of 0.5, a pixel of alpha 0.5 becomes 1 and one of 0.25
                // becomes 0.5. The floor of 0.05 limits how far a faint sprite is boosted; with no
                // counted pixels the baseline is 1 and alpha is unchanged.
                float baseline = coverages.Count > 0 ? Mathf.Max(0.05f, coverages[coverages.Count / 2]) : 1f;

                for (int i = 0; i < colours.Length; i++)
                {
                    // Lightness is relative to the brightest opaque pixel: with brightest 0.8, a
                    // pixel whose top channel is 0.4 becomes grey 0.5. Clamped because a faint
                    // pixel can be brighter than brightest.
                    float lightness = Mathf.Clamp01(colours[i].maxColorComponent / brightest);
                    colours[i] = new Color(lightness, lightness, lightness, Mathf.Clamp01(colours[i].a / baseline));
                }
                pixels.SetPixels(colours);
                pixels.Apply();

                // Sprite.Create takes a pivot as a fraction of the rect, while sprite.pivot is in
                // pixels, so it is divided by the size.
                var pivot = new Vector2(sprite.pivot.x / sprite.rect.width, sprite.pivot.y / sprite.rect.height);
                // Pixels per unit and slice border are carried over, so a sliced image draws the
                // grey copy at the same scale and corners as the original.
                greyed = Sprite.Create(pixels, new Rect(0, 0, width, height), pivot, sprite.pixelsPerUnit, 0, SpriteMeshType.FullRect, sprite.border);
                greyed.name = pixels.name;
            }
            catch (Exception e)
            {
                // Any failure, such as a texture the GPU copy cannot handle, is logged and cached
                // as null below, so it is not tried again.
                Log.Warning($"Allavo button: couldn't recolour {sprite.name}: {e.Message}");
                greyed = null;
            }

            cache[sprite] = greyed;
            // True only when a grey sprite was made; the cache then serves it on later calls.
            return greyed;
        }

        /// <summary>A raw image that doesn't catch clicks.</summary>
        internal static RawImage Picture(string name, Transform parent, Texture texture, Color color)
        {
            // Its texture is drawn with the given colour as a tint, so the white generated
            // textures take any colour.
            var picture = new GameObject(name, typeof(RectTransform)).AddComponent<RawImage>();
            picture.transform.SetParent(parent, false);
            picture.texture = texture;
            picture.color = color;
            // Decorations never take clicks, so they cannot block the buttons under them.
            picture.raycastTarget = false;
            return picture;
        }

        /// <summary>
        /// The spiral emblem, drawn rather than loaded: a ring and an arm
        /// that winds out from the centre until it meets the ring.
        /// </summary>
        internal static Texture2D spiral;
        /// <summary>
        /// Built once on first use and kept for the rest of the session; every panel and button
        /// shares the same texture.
        /// </summary>
        internal static Texture2D Spiral()
        {
            if (spiral) return spiral;

            // The texture is pure white; only alpha carries the shape, so RawImage's colour tints
            // it.
            const int size = 128;
            // Antialiasing width: 1.5 texels in the -1..1 space, about 0.0117.
            const float aa = 1.5f / size;
            const float turns = 1.75f;            // the arm reaches radius 0.72 after this many turns
            const float end = 0.88f / 0.72f;      // where the arm meets the ring

            var pixels = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "AllavoSpiral" };
            // Assigned before filling, so the cache never holds a missing texture once this call
            // returns.
            spiral = pixels;
            var colours = new Color32[size * size];

            for (int row = 0; row < size; row++)
                for (int col = 0; col < size; col++)
                {
                    // u and v map texel centres onto -1..1, with the centre of the texture at 0,0.
                    float u = (col + 0.5f) / size * 2f - 1f;
                    float v = (row + 0.5f) / size * 2f - 1f;
                    float radius = Mathf.Sqrt(u * u + v * v);
                    float angle = Mathf.Atan2(v, u);
                    // Angles are brought into 0..2π so the winding count below starts at the
                    // positive x axis.
                    if (angle < 0) angle += Mathf.PI * 2;

                    // The minimum of a rise around radius 0.86 and a fall around 0.98 keeps only
                    // the ring between them, with soft edges.
                    float ring = Mathf.Min(Band(radius, 0.86f, aa), 1f - Band(radius, 0.98f, aa));

                    float arm = 0;
                    // The arm is an Archimedean spiral whose radius is 0.72 times along. Each i
                    // tests the pixel against one more winding: ceil(1.222 * 1.75) + 1 = 4
                    // windings, stopping early once along passes end.
                    for (int i = 0; i < Mathf.CeilToInt(end * turns) + 1; i++)
                    {
                        // Example: a pixel at angle π on winding 0 has along = π / (3.5π) ≈ 0.286,
                        // so the arm there sits at radius 0.72 * 0.286 ≈ 0.206.
                        float along = (angle + Mathf.PI * 2 * i) / (Mathf.PI * 2 * turns);
                        if (along > end) break;
                        // The arm thickens from 0.025 at the centre to 0.075 where along reaches
                        // 1, and stays at 0.075 beyond.
                        float width = Mathf.Lerp(0.025f, 0.075f, Mathf.Clamp01(along));
                        float off = Mathf.Abs(radius - 0.72f * along);
                        // Full alpha within the arm's half-width, fading to 0 over one aa past it;
                        // the brightest winding wins.
                        arm = Mathf.Max(arm, 1 - Mathf.Clamp01((off - width) / aa));
                    }

                    // Ring and arm are merged by maximum, so they join without a seam where the
                    // arm reaches radius 0.88.
                    colours[row * size + col] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(Mathf.Max(ring, arm)) * 255f));
                }

            pixels.SetPixels32(colours);
            pixels.Apply();
            return pixels;
        }

        /// <summary>1 inside the edge, easing to 0 across the antialiased width.</summary>
        static float Band(float r, float edge, float aa) => Mathf.Clamp01((r - edge) / aa + 0.5f);

        /// <summary>The soft vertical band that sweeps across the button.</summary>
        static Texture2D shine;
        /// <summary>
        /// A 64x1 strip, built once and cached like the spiral; the button stretches it 60 wide and
        /// full height.
        /// </summary>
        static Texture2D Shine()
        {
            if (shine) return shine;

            var pixels = new Texture2D(64, 1, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "AllavoShine" };
            shine = pixels;
            var colours = new Color32[64];
            for (int col = 0; col < 64; col++)
            {
                // Alpha is sin cubed across the strip: about 1 at the middle texel and near 0 at
                // either end, so the band has no hard edges.
                float s = Mathf.Sin((col + 0.5f) / 64f * Mathf.PI);
                colours[col] = new Color32(255, 255, 255, (byte)(s * s * s * 255f));
            }
            pixels.SetPixels32(colours);
            pixels.Apply();
            return pixels;
        }

        /// <summary>The panel's edge fade, cached like the spiral.</summary>
        static Texture2D fade;
        /// <summary>
        /// A 256x1 strip read left to right: strongest just past the left edge and fading out to
        /// the right.
        /// </summary>
        internal static Texture2D Fade()
        {
            if (fade) return fade;

            var pixels = new Texture2D(256, 1, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "AllavoFade" };
            fade = pixels;
            var colours = new Color32[256];
            for (int col = 0; col < 256; col++)
            {
                float u = (col + 0.5f) / 256;
                // A quick smoothstep rise over the first 5%, then a (1 - u)^1.6 fall. At u = 0.025
                // alpha is 0.5 * 0.96 ≈ 0.48; at u = 0.5 it is 1 * 0.33 ≈ 0.33.
                float alpha = Mathf.SmoothStep(0, 1, Mathf.Clamp01(u / 0.05f)) * Mathf.Pow(1 - u, 1.6f);
                colours[col] = new Color32(255, 255, 255, (byte)(alpha * 255));
            }
            pixels.SetPixels32(colours);
            pixels.Apply();
            return pixels;
        }

        /// <summary>
        /// Set in Start; the button, the survivor lookup and the font all come from it.
        /// </summary>
        CharacterSelectController controller;
        /// <summary>
        /// Applied by Label to every text in the panel when present.
        /// </summary>
        TMP_FontAsset font;
        /// <summary>
        /// Full-screen rect under the root canvas; the panel is built under it and OnTop gives it
        /// its own canvas.
        /// </summary>
        RectTransform holder;
        RectTransform overlayRect;        // the screen-scaled reference rect
        /// <summary>
        /// Destroyed and rebuilt by SetOpen and Rebuild; null while closed.
        /// </summary>
        RectTransform panel;              // the panel being shown, if any
        RectTransform helpFrame;          // the panel's frame, scaled like the reference rect
        MPButton button;                  // the copy left beside the Ready button
        /// <summary>
        /// Every text label of the copy except the glyph; SetLabel writes ALLAVO into the active
        /// ones.
        /// </summary>
        TextMeshProUGUI[] buttonLabels;
        TextMeshProUGUI glyphLabel;       // the copy's input glyph
        /// <summary>
        /// The last glyph read for the open-panel action, or null with no pad or no action.
        /// </summary>
        string padGlyph;
        /// <summary>
        /// The copied button's glyph objects, moved to the label's other side and shown only with a
        /// pad.
        /// </summary>
        readonly List<GameObject> glyphParts = new List<GameObject>();
        /// <summary>
        /// Starts far in the past, so the first SetLabel with a pad reads the glyph at once.
        /// </summary>
        float padGlyphAt = -10f;
        /// <summary>
        /// The glyph part that holds the glyph label; PlaceGlyph moves it.
        /// </summary>
        RectTransform glyphHolder;
        /// <summary>
        /// The holder's x before it was mirrored; its negation is the mirrored x that PlaceGlyph
        /// starts from.
        /// </summary>
        float glyphBaseX;
        /// <summary>
        /// Cleared whenever the glyph text changes, so PlaceGlyph runs again for the new text.
        /// </summary>
        bool glyphPlaced;
        string shown;                     // the survivor the panel was built for
        bool open;
        /// <summary>
        /// The event system whose selection Mute took over, so Unmute can hand it back.
        /// </summary>
        EventSystem padSystem;
        /// <summary>
        /// What the pad had selected before the panel opened.
        /// </summary>
        GameObject selectedBefore;
        MPButton closeButton;
        TextMeshProUGUI replayLabel;
        /// <summary>
        /// True once a tutorial is queued from the open panel; BuildReplayButton resets it when the
        /// panel is rebuilt.
        /// </summary>
        bool replayDone;
        RectTransform detail;
        /// <summary>
        /// The list's scrolling window and its content, used by InView.
        /// </summary>
        RectTransform listViewport;
        RectTransform listContent;
        /// <summary>
        /// The partner shown in the detail pane; Select ignores a request for the same one.
        /// </summary>
        string selected;
        /// <summary>
        /// Static, so the canvas dump in OnTop is logged once per session, not once per panel.
        /// </summary>
        static bool loggedCanvases;
        /// <summary>
        /// Shared by every Rounded box.
        /// </summary>
        static Sprite rounded;
        /// <summary>
        /// The rows of the current list, in display order; cleared on every Rebuild.
        /// </summary>
        readonly List<Row> rows = new List<Row>();
        /// <summary>
        /// The last partner looked at, per survivor, so reopening the panel returns to it.
        /// </summary>
        readonly Dictionary<string, string> picked = new Dictionary<string, string>();

        // The stage's input events are muted while the panel is open, and put
        // back a frame after it closes.
        readonly List<HGGamepadInputEvent> mutedEvents = new List<HGGamepadInputEvent>();
        /// <summary>
        /// -1 means no unmute is pending.
        /// </summary>
        int unmuteFrame = -1;             // when the last mute ended
        /// <summary>
        /// Replaced in CopyOf by the action the Ready button's own pad event uses, when it has one.
        /// </summary>
        string readyAction = "UISubmitAlt";   // the Ready button's own action

        /// <summary>
        /// Runs each frame from LateUpdate: first any pending unmute, then the pad's open, close
        /// and replay presses, then the replay label.
        /// </summary>
        void PadInput()
        {
            // Re-enables the muted stage events once the frame after closing has come.
            if (unmuteFrame >= 0 && Time.frameCount >= unmuteFrame)
            {
                unmuteFrame = -1;
                foreach (var stage in mutedEvents) if (stage) stage.enabled = true;
                mutedEvents.Clear();
            }

            var padSystem = AllavoPad.PadEventSystem();
            // Pad input is read only while the ALLAVO button is on screen, so a hidden button also
            // means no pad toggle.
            if (!padSystem || padSystem.player == null || !button || !button.gameObject.activeInHierarchy) return;

            // Rewired action ids 6 and 15 are read as button presses. The toggle is tested first,
            // so one press never both toggles and replays; 15 only closes.
            if (padSystem.player.GetButtonDown(6)) SetOpen(!open);
            else if (open && padSystem.player.GetButtonDown(15)) SetOpen(false);
            else if (open && Chosen() is string chosen && ReadyActionPressed(padSystem)) ReplayTutorial(chosen);

            if (open) SetReplayLabel(padSystem);
        }

        /// <summary>Whether the Ready button's action was pressed on this pad.</summary>
        bool ReadyActionPressed(MPEventSystem eventSystem)
        {
            try
            {
                // Looked up by name, which can throw if the pad has no action of that name; any
                // exception counts as not pressed.
                return eventSystem.player.GetButtonDown(readyAction);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Queues this shinobi's tutorial again.</summary>
        void ReplayTutorial(string character)
        {
            // Survivors with no tutorial do nothing, and replayDone stays false.
            if (!AllavoTutorialBook.Has(character)) return;

            AllavoTutorial.Replay(character);
            // The label then shows a confirmation in place of the prompt until the panel is
            // rebuilt.
            replayDone = true;
            SetReplayLabel(AllavoPad.PadEventSystem());
        }

        /// <summary>
        /// Called each frame while open, with the pad event system or null.
        /// </summary>
        void SetReplayLabel(MPEventSystem eventSystem)
        {
            if (!replayLabel) return;

            string text;
            if (replayDone)
            {
                // Shows a confirmation once a replay is queued, with no glyph.
                text = AllavoBook.Pick("SE VERÁ AL EMPEZAR", "SHOWS AT RUN START");
            }
            else
            {
                // The glyph of the Ready button's action, since the same press replays the
                // tutorial while the panel is open; without a pad the label has no glyph.
                var glyph = eventSystem ? AllavoPad.Glyph(eventSystem, readyAction, Rewired.AxisRange.Full) : null;
                text = (glyph != null ? glyph + "  " : "") + AllavoBook.Pick("VER TUTORIAL", "SHOW TUTORIAL");
            }

            // Only assigned on change, so an unchanged label is not rewritten every frame.
            if (replayLabel.text != text) replayLabel.text = text;
        }

        /// <summary>Mutes the stage's input events for as long as the panel is open.</summary>
        void Mute()
        {
            // Cancels any unmute still pending from a close just before, so those events stay off.
            unmuteFrame = -1;

            // Every enabled pad input event in the scene is turned off and recorded; the Contains
            // check keeps an event from being listed twice when Mute runs again.
            foreach (var stage in UnityEngine.Object.FindObjectsOfType<HGGamepadInputEvent>())
                if (stage.enabled && !mutedEvents.Contains(stage))
                {
                    stage.enabled = false;
                    mutedEvents.Add(stage);
                }

            // The pad's selection moves into the panel and is given back on close.
            var padSystem = AllavoPad.PadEventSystem();
            // The selected pair's row, or the close button; when neither exists, the pad selection
            // is left where it was.
            var focus = FocusButton();
            if (padSystem && focus)
            {
                this.padSystem = padSystem;
                // Saved before moving the selection, so Unmute can put it back.
                selectedBefore = padSystem.currentSelectedGameObject;
                padSystem.SetSelectedGameObject(focus.gameObject);
            }
        }

        /// <summary>
        /// Undoes Mute when the panel closes; the events are re-enabled by PadInput on the frame
        /// after.
        /// </summary>
        void Unmute()
        {
            // Held back a frame, so the press that closed the panel doesn't reach the stage.
            if (mutedEvents.Count > 0) unmuteFrame = Time.frameCount + 1;

            if (padSystem)
            {
                // The earlier selection is restored only if it is still active; otherwise the pad
                // is left with nothing selected.
                if (selectedBefore && selectedBefore.activeInHierarchy) padSystem.SetSelectedGameObject(selectedBefore);
                else padSystem.SetSelectedGameObject(null);
            }

            // Both cleared, so a later Rebuild does not move focus into a panel that isn't being
            // driven by a pad.
            padSystem = null;
            selectedBefore = null;
        }

        /// <summary>The Ready button, or the Unready one while it stands in for it.</summary>
        internal MPButton ReadyButton()
        {
            // Null when there is no controller or neither button is visible; LateUpdate then hides
            // the copy.
            if (!controller) return null;
            if (controller.readyButton && controller.readyButton.gameObject.activeInHierarchy) return controller.readyButton;
            if (controller.unreadyButton && controller.unreadyButton.gameObject.activeInHierarchy) return controller.unreadyButton;
            return null;
        }

        /// <summary>
        /// A copy of the lobby's Ready button, stripped of what belongs to
        /// pressing it, pointed at this panel instead, and wearing this mod's
        /// name and colour.
        /// </summary>
        MPButton CopyOf(MPButton ready)
        {
            // The Ready button's pad action is read before the clone is stripped, so the replay
            // prompt uses the same action.
            var readyEvent = ready.GetComponentInChildren<HGGamepadInputEvent>(true);
            // An empty action name keeps the default.
            if (readyEvent && !string.IsNullOrEmpty(readyEvent.actionName)) readyAction = readyEvent.actionName;

            // Cloned under Ready's parent, so it shares its canvas, styling and scale.
            var instance = UnityEngine.Object.Instantiate(ready.gameObject, ready.transform.parent, false);
            instance.name = "AllavoButton";

            // Components are matched by type name. Those that rebind the glyph, react to the pad
            // or rewrite the label's text are removed.
            foreach (var part in instance.GetComponentsInChildren<Component>(true))
            {
                if (!part) continue;
                var name = part.GetType().Name;
                // The binding display is removed; its label becomes glyphLabel, which SetLabel
                // writes by hand.
                if (name == "InputBindingDisplayController")
                {
                    // The first glyph label is kept and written by hand; any other is hidden.
                    if (!glyphLabel) glyphLabel = part.GetComponent<TextMeshProUGUI>();
                    else part.gameObject.SetActive(false);
                    // DestroyImmediate, so the lookups that follow in this call no longer find the
                    // removed components.
                    UnityEngine.Object.DestroyImmediate(part);
                }
                else if (name == "HGGamepadInputEvent" || name == "LanguageTextMeshController")
                {
                    // Removing these leaves the copy with no pad action of its own and keeps its
                    // label from being rewritten with Ready's text.
                    UnityEngine.Object.DestroyImmediate(part);
                }
            }
            // The glyph parts are found and mirrored before Personalize, which uses InGlyph to
            // leave them uncoloured.
            GlyphParts(instance.transform);

            // Without an MPButton the clone is useless, so it is destroyed and LateUpdate tries
            // again next frame.
            var copy = instance.GetComponent<MPButton>();
            if (!copy)
            {
                UnityEngine.Object.Destroy(instance);
                return null;
            }

            // A fresh event drops every listener copied from Ready, so clicking the copy only
            // toggles the panel.
            copy.onClick = new Button.ButtonClickedEvent();
            copy.onClick.AddListener(() => SetOpen(!open));

            // Made clickable even if Ready was cloned while disabled.
            copy.interactable = true;
            // Set by reflection; any field missing or of another type is skipped.
            SetField(copy, "updateTextOnHover", false);
            SetField(copy, "defaultFallbackButton", false);
            // Fresh events drop Ready's select and deselect listeners.
            SetField(copy, "onSelect", new UnityEngine.Events.UnityEvent());
            SetField(copy, "onDeselect", new UnityEngine.Events.UnityEvent());

            // Kept out of the lobby's layout group.
            var layout = instance.GetComponent<LayoutElement>() ?? instance.AddComponent<LayoutElement>();
            // Kept out of the lobby's layout group, so PlaceButton's manual position holds.
            layout.ignoreLayout = true;

            // Every label but the glyph, including inactive ones, so later activation still shows
            // ALLAVO.
            buttonLabels = Array.FindAll(instance.GetComponentsInChildren<TextMeshProUGUI>(true), label => label != glyphLabel);
            // Writes the text and glyph before the colours are set.
            SetLabel();
            Personalize(copy);
            return copy;
        }

        /// <summary>A dark orange copy of the button's frame, drawn behind it.</summary>
        void Backing(Image image)
        {
            // Added as a new sibling of the image rather than a child, so the backing is not
            // tinted by the button's state colours.
            backing = new GameObject("AllavoButtonBack", typeof(RectTransform)).AddComponent<Image>();
            backing.transform.SetParent(image.transform.parent, false);
            // Taking the image's index puts the backing just before it, so it is drawn first,
            // behind.
            backing.transform.SetSiblingIndex(image.transform.GetSiblingIndex());
            // Out of the layout group too; PlaceButton positions it.
            backing.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;

            // Same sprite, slicing and corner scale as the frame, so its outline matches.
            backing.sprite = image.sprite;
            backing.type = image.type;
            backing.pixelsPerUnitMultiplier = image.pixelsPerUnitMultiplier;

            backing.color = new Color(0.45f, 0.2f, 0.04f, 1f);
            backing.raycastTarget = false;   // its parent is the click target
        }
        /// <summary>
        /// The dark orange frame behind the copy; null until Personalize finds a coloured target
        /// graphic.
        /// </summary>
        Image backing;

        /// <summary>
        /// The copy's looks rewritten: white labels with a dark outline, its
        /// images recoloured orange, a spiral in its corner and a band of
        /// light sweeping over it.
        /// </summary>
        void Personalize(MPButton copied)
        {
            // The copy's rect, parent of the shine area and the spiral.
            var rect = (RectTransform)copied.transform;

            // Logs the copied button's state colours, once per copy.
            Log.Info($"Allavo button: transition {copied.transition}, colors normal {copied.colors.normalColor} highlighted {copied.colors.highlightedColor}");
            // Glyph images are skipped so the game's glyph keeps its own colours.
            foreach (var image in copied.GetComponentsInChildren<Image>(true))
            {
                if (!InGlyph(image.transform))
                {
                    var color = image.color;
                    Log.Info($"Allavo button: image {image.name} sprite {(image.sprite ? image.sprite.name : "-")} color {color} material {(image.material ? image.material.name + " / " + image.material.shader.name : "-")} target {image == copied.targetGraphic}");

                    // Coloured images are printed solid orange; grey ones keep
                    // their lightness under the orange tint.
                    if (Saturation(color) > 0.25f)
                    {
                        // Coloured images become solid orange.
                        image.color = new Color(jumpsuit.r, jumpsuit.g, jumpsuit.b, 1f);
                        // The sprite is replaced by a grey copy of its shape, so the old colours
                        // no longer tint the orange; a refused sprite stays as it was.
                        if (image.sprite && GreyOf(image.sprite, false, out var solid)) image.sprite = solid;
                        // Only the frame the button tints gets the dark orange backing.
                        if (image == copied.targetGraphic) Backing(image);
                    }
                    else
                    {
                        // Grey images are whitened only if the sprite has enough colour to
                        // convert; otherwise the image is left alone.
                        if (image.sprite && GreyOf(image.sprite, true, out var white))
                        {
                            image.sprite = white;
                            // The orange is scaled by the original colour's top channel: an image
                            // tinted (0.5, 0.5, 0.5) becomes (0.5, 0.26, 0.05).
                            image.color = new Color(jumpsuit.r * color.maxColorComponent, jumpsuit.g * color.maxColorComponent, jumpsuit.b * color.maxColorComponent, 1f);
                        }
                    }
                }
            }

            // Opaque state colours, so the tint doesn't fade the art.
            if (copied.transition == Selectable.Transition.ColorTint)
            {
                // ColorTint multiplies the target graphic by the state colour, so each state's
                // alpha is forced to 1.
                var c = copied.colors;
                c.normalColor = Opaque(c.normalColor);
                c.highlightedColor = Opaque(c.highlightedColor);
                c.pressedColor = Opaque(c.pressedColor);
                c.selectedColor = Opaque(c.selectedColor);
                copied.colors = c;
            }

            // Any faded canvas group cloned from Ready is brought to full alpha.
            foreach (var group in copied.GetComponentsInChildren<CanvasGroup>(true))
            {
                Log.Info($"Allavo button: group {group.name} alpha {group.alpha}");
                group.alpha = 1f;
            }

            // Labels become white with a dark outline; unlike the images, they are not tinted
            // orange.
            foreach (var label in buttonLabels)
            {
                if (!label) continue;
                label.color = Color.white;
                label.characterSpacing = 6f;
                label.outlineColor = new Color32(60, 22, 4, 255);
                label.outlineWidth = 0.18f;
            }

            // The shine: a soft vertical band sweeping across the button,
            // kept inside its frame by a mask.
            var shineArea = new GameObject("AllavoShine", typeof(RectTransform), typeof(RectMask2D)).GetComponent<RectTransform>();
            // The shine area fills the button, less 4 on every side; its RectMask2D clips the band
            // to that area.
            shineArea.SetParent(rect, false);
            Stretch(shineArea, 4f);

            // The band is anchored to the area's left edge, 60 wide and full height, tinted warm
            // and faint; AllavoButtonLook receives it with the area.
            var band = Picture("Band", shineArea, Shine(), new Color(1f, 0.95f, 0.8f, 0.22f));
            band.rectTransform.anchorMin = new Vector2(0f, 0f);
            band.rectTransform.anchorMax = new Vector2(0f, 1f);
            band.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            band.rectTransform.sizeDelta = new Vector2(60f, 0f);

            // The spiral sits on the button's left edge.
            var spiralImage = Picture("AllavoSpiral", rect, Spiral(), jacketBlack);
            // The spiral is centred on the button's left edge, half over it and half outside.
            spiralImage.rectTransform.anchorMin = spiralImage.rectTransform.anchorMax = new Vector2(0f, 0.5f);
            spiralImage.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            // The spiral, band and area are handed to AllavoButtonLook, added to the copy.
            var look = copied.gameObject.AddComponent<AllavoButtonLook>();
            look.spiral = spiralImage.rectTransform;
            look.band = band.rectTransform;
            look.area = shineArea;
        }

        /// <summary>Solid alpha, same colour.</summary>
        static Color Opaque(Color c) => new Color(c.r, c.g, c.b, 1f);

        /// <summary>How much colour a pixel has, 0 for grey and 1 for pure colour.</summary>
        static float Saturation(Color c)
        {
            // Saturation as in HSV: (1, 0.5, 0.5) gives (1 - 0.5) / 1 = 0.5; grey gives 0.
            float max = c.maxColorComponent, min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
            // Near-black pixels count as grey, so max is never divided when it is tiny.
            return max > 0.01f ? (max - min) / max : 0f;
        }

        /// <summary>Sets a field by name, if it exists and has the value's type.</summary>
        static void SetField(object target, string name, object value)
        {
            // Public and non-public instance fields are searched, so private fields of MPButton
            // can be set.
            var field = target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            // The value's type must match exactly, so a boxed bool sets only a bool field. value
            // must not be null, since its type is read.
            if (field != null && field.FieldType == value.GetType()) field.SetValue(target, value);
        }

        /// <summary>
        /// Finds the parts of the copy that make up the input glyph, takes
        /// them out of the layout and mirrors them to the label's other side.
        /// </summary>
        void GlyphParts(Transform copy)
        {
            // Rebuilt on each copy, so parts from an earlier copy are not kept.
            glyphParts.Clear();

            // Every immediate child that holds the glyph and no other label.
            foreach (Transform child in copy)
            {
                // Reads as (holds the glyph label) or (named with Glyph), since && binds tighter
                // than ||.
                if (glyphLabel && glyphLabel.transform.IsChildOf(child) || child.name.Contains("Glyph"))
                {
                    bool labelled = false;
                    // A child that also holds any other label is skipped, so the ALLAVO text is
                    // never mirrored with the glyph.
                    foreach (var label in child.GetComponentsInChildren<TextMeshProUGUI>(true)) labelled |= label != glyphLabel;
                    if (!labelled) glyphParts.Add(child.gameObject);
                }
            }
            // If no child qualified, the glyph label itself is moved.
            if (glyphLabel && glyphParts.Count == 0) glyphParts.Add(glyphLabel.gameObject);

            foreach (var part in glyphParts)
            {
                var slot = (RectTransform)part.transform;
                // The part that holds the glyph label becomes the holder PlaceGlyph moves.
                if (glyphLabel && glyphLabel.transform.IsChildOf(slot))
                {
                    glyphHolder = slot;
                    // Read before the mirroring below changes it.
                    glyphBaseX = slot.anchoredPosition.x;
                }
                // Logs the part's rect as found, before it is mirrored.
                Log.Info($"Allavo button: glyph part {part.name} anchors {slot.anchorMin}-{slot.anchorMax} pivot {slot.pivot} at {slot.anchoredPosition} size {slot.sizeDelta}");

                (part.GetComponent<LayoutElement>() ?? part.AddComponent<LayoutElement>()).ignoreLayout = true;

                // Mirrored: anchors, pivot and position flipped horizontally.
                var min = slot.anchorMin;
                // Example: anchors 0.8–1.0, pivot 1, x −10 become anchors 0–0.2, pivot 0, x 10,
                // the same slot mirrored across the button.
                var max = slot.anchorMax;
                slot.anchorMin = new Vector2(1f - max.x, min.y);
                slot.anchorMax = new Vector2(1f - min.x, max.y);
                slot.pivot = new Vector2(1f - slot.pivot.x, slot.pivot.y);
                slot.anchoredPosition = new Vector2(-slot.anchoredPosition.x, slot.anchoredPosition.y);
            }
        }

        /// <summary>Whether this transform is inside the game's glyph.</summary>
        bool InGlyph(Transform part)
        {
            // IsChildOf is also true for the glyph part itself, not only for what lies under it.
            foreach (var glyph in glyphParts) if (glyph && part.IsChildOf(glyph.transform)) return true;
            return false;
        }

        /// <summary>
        /// Called from CopyOf and from PlaceButton each frame; it writes only what changed.
        /// </summary>
        void SetLabel()
        {
            // Null until CopyOf has run.
            if (buttonLabels == null) return;

            foreach (var label in buttonLabels)
                if (label && label.gameObject.activeSelf && label.text != buttonText) label.text = buttonText;

            // The glyph is shown only with a pad, and re-read once a second:
            // the pad can come or go while the screen is open.
            var padSystem = AllavoPad.PadEventSystem();
            // The glyph is read again at most once a second, on unscaled time so a paused game
            // still refreshes it.
            if (padSystem && Time.unscaledTime - padGlyphAt > 1f)
            {
                padGlyphAt = Time.unscaledTime;
                var action = PadActionName();
                // No action name means no glyph, and the glyph parts are hidden.
                padGlyph = action != null ? AllavoPad.Glyph(padSystem, action, Rewired.AxisRange.Full) : null;
            }

            // Shown only with a pad and a readable glyph.
            bool glyph = padSystem && padGlyph != null;
            foreach (var part in glyphParts)
                if (part && part.activeSelf != glyph) part.SetActive(glyph);
            if (glyphLabel && glyph && glyphLabel.text != padGlyph)
            {
                glyphLabel.text = padGlyph;
                // A new glyph text has a different first character, so its position must be worked
                // out again.
                glyphPlaced = false;
            }
            // Also runs once after the parts first appear.
            if (glyph && !glyphPlaced) PlaceGlyph();
        }

        /// <summary>
        /// Moves the glyph's holder so that the glyph's first character
        /// lands where its mirrored slot puts it.
        /// </summary>
        void PlaceGlyph()
        {
            // Without a holder or label there is nothing to place.
            if (!glyphHolder || !glyphLabel) return;

            // The mesh is rebuilt now, so textInfo describes the text just written and not last
            // frame's.
            glyphLabel.ForceMeshUpdate();
            var info = glyphLabel.textInfo;
            // An empty glyph leaves the holder where it is, and glyphPlaced stays false so it is
            // tried again.
            if (info == null || info.characterCount == 0) return;

            var c = info.characterInfo[0];
            var centre = glyphLabel.transform.TransformPoint((c.bottomLeft + c.topRight) * 0.5f);
            // The first character's centre as an offset from the holder's pivot, in the parent's
            // units. It does not depend on where the holder sits, so repeated calls give the same
            // result.
            var distance = glyphHolder.InverseTransformPoint(centre).x * glyphHolder.localScale.x;

            // Example: glyphBaseX −40 and the character 6 to the right of the pivot. Its centre
            // was at −34, so the mirrored spot is 34; the holder goes to 40 − 12 = 28, putting the
            // centre at 28 + 6 = 34.
            glyphHolder.anchoredPosition = new Vector2(-glyphBaseX - 2f * distance, glyphHolder.anchoredPosition.y);
            glyphPlaced = true;
        }

        /// <summary>The survivor being picked: one of ours by name, or another one by its body.</summary>
        string Chosen()
        {
            // Null when no survivor is chosen or it has no body, which hides the button and closes
            // the panel.
            var survivor = controller ? controller.currentSurvivorDef : null;
            if (!survivor || !survivor.bodyPrefab) return null;

            string body = survivor.bodyPrefab.name;
            // Survivors flagged by Allavo.IsImpostor get the other: prefix on their body name, so
            // they never match a listed character.
            if (Allavo.IsImpostor(survivor.bodyPrefab)) return "other:" + body;
            // One of Allavo's characters by its name, else the body name.
            return Allavo.NameOf(survivor.bodyPrefab) ?? body;
        }

        /// <summary>
        /// Strings with the other: prefix and unknown body names are never ours.
        /// </summary>
        static bool Ours(string character) => character != null && Array.IndexOf(Allavo.characters, character) >= 0;

        /// <summary>
        /// Always destroys the current panel first, so SetOpen(true) while open rebuilds it from
        /// scratch.
        /// </summary>
        void SetOpen(bool value)
        {
            // Whether a panel existed before this call, which decides whether to mute or unmute.
            bool wasOpen = panel;
            open = value;
            if (panel) Destroy(panel.gameObject);
            panel = null;
            shown = null;

            // Opening with no survivor builds nothing.
            if (open && Chosen() != null)
            {
                Rebuild(Chosen());
                // Muted only when going from closed to open; a rebuild while open leaves the muted
                // list and saved selection alone.
                if (!wasOpen) Mute();
            }
            else if (wasOpen)
            {
                // Also reached when opening was asked for but no survivor is chosen, so a panel
                // that was showing is still unmuted.
                Unmute();
            }
        }

        /// <summary>Keeps the copy the Ready button's size, just to its right, with its backing under it.</summary>
        void PlaceButton(MPButton ready)
        {
            // Both rects share a parent, so the copy can copy Ready's anchors and offsets
            // directly.
            var readyRect = (RectTransform)ready.transform;
            var rect = (RectTransform)button.transform;
            // Moved back under Ready's parent if the two were parented apart.
            if (rect.parent != readyRect.parent) rect.SetParent(readyRect.parent, false);

            rect.anchorMin = readyRect.anchorMin;
            rect.anchorMax = readyRect.anchorMax;
            rect.pivot = readyRect.pivot;
            // The copy is kept Ready's size and scale, and follows it if Ready changes.
            rect.sizeDelta = readyRect.sizeDelta;
            rect.localScale = readyRect.localScale;
            // Offset by Ready's drawn width plus the gap: Ready 300 wide at x 100 puts the copy at
            // 100 + 300 + 10 = 410.
            rect.anchoredPosition = readyRect.anchoredPosition + new Vector2(readyRect.rect.width + buttonGap, 0f);

            if (backing)
            {
                var back = backing.rectTransform;
                if (back.parent != rect.parent) back.SetParent(rect.parent, false);
                // Compares against the slot just before the button; the backing is moved only when
                // it isn't there.
                if (back.GetSiblingIndex() != rect.GetSiblingIndex() - 1) back.SetSiblingIndex(rect.GetSiblingIndex());
                back.anchorMin = rect.anchorMin;
                back.anchorMax = rect.anchorMax;
                back.pivot = rect.pivot;
                back.sizeDelta = rect.sizeDelta;
                back.localScale = rect.localScale;
                // Given the copy's exact rect, so the backing sits under it.
                back.anchoredPosition = rect.anchoredPosition;
            }

            // Refreshes the label and glyph every frame, which keeps the glyph current as pads
            // come and go.
            SetLabel();
        }

        /// <summary>The character's colour, or orange.</summary>
        internal static Color ColorOf(string character)
        {
            // Keyed by body name; any name not listed, including other: survivors, gets the
            // default orange.
            switch (character)
            {
                case "NarutoShippudenBody": return new Color(1f, 0.55f, 0.1f);    // Kurama orange
                case "NarutoSageBody": return new Color(0.9f, 0.25f, 0.15f);    // Rasengan red
                case "SasukeShippudenBody": return new Color(0.3f, 0.6f, 1f);     // Amaterasu blue
                case "SasukeMangekyouBody": return new Color(0.6f, 0.35f, 0.9f);   // Susanoo violet
                case "MinatoBody": return new Color(1f, 0.85f, 0.25f);     // Hiraishin gold
                case "NarutoSixPathsBody": return new Color(1f, 0.72f, 0.05f);    // Six Paths gold
                case "SasukeRinneganBody": return new Color(0.72f, 0.5f, 1f);     // Rinnegan violet
                case "HakuBody": return new Color(0.55f, 0.9f, 1f);     // Hyoton ice
                case "ZabuzaBody": return new Color(0.66f, 0.74f, 0.86f);   // Suiton blade-water
                case "KabutoBody": return new Color(0.78f, 0.62f, 1f);     // Sennin lavender
                case "MadaraBody": return new Color(0.85f, 0.15f, 0.12f);  // Amaterasu crimson
                case "HashiramaBody": return new Color(0.45f, 0.85f, 0.35f);  // Mokuton green
                default: return orange;
            }
        }

        /// <summary>The released shinobi, those with a bond to this one first.</summary>
        static List<(string, bool)> PartnersOf(string character)
        {
            // Released partners with a bond come first, then released partners without one, each
            // group in Allavo.characters order. Unreleased characters and this character itself
            // are left out.
            var bonded = new List<(string, bool)>();
            var others = new List<(string, bool)>();
            foreach (var other in Allavo.characters)
            {
                if (other == character) continue;
                bool released = Array.IndexOf(Allavo.released, other) >= 0;
                // The bool in each pair is true only for bonded partners.
                if (released && AllavoBook.Of(character, other) != null) bonded.Add((other, true));
                else if (released) others.Add((other, false));
            }
            bonded.AddRange(others);
            return bonded;
        }

        /// <summary>The panel's layout, in the panel's own pixels.</summary>
        const float panelWidth = 1560f, panelHeight = 880f, pad = 24f;
        /// <summary>
        /// The panel's layout sizes in its own units. The window, 1560x880 centred in the 1920x1080
        /// frame, holds a header 112 tall and a list pane 440 wide.
        /// </summary>
        const float headerHeight = 112f, listWidth = 440f;
        /// <summary>
        /// A list row is 74 tall plus an 8 gap, a stride of 82, with a 54 portrait.
        /// </summary>
        const float rowHeight = 74f, rowGap = 8f, rowPortrait = 54f;

        /// <summary>
        /// Builds the whole panel for one survivor. Order matters: OnTop before building, the list
        /// before Select so its rows exist, and SetLayer last so every new object joins the
        /// holder's layer.
        /// </summary>
        void Rebuild(string character)
        {
            // A panel from an earlier build is removed first, so only one exists.
            if (panel) Destroy(panel.gameObject);
            shown = character;
            rows.Clear();
            // Run on every rebuild, so the panel stays above canvases opened since the last one.
            OnTop();
            // Most accents follow the survivor's own colour.
            var own = ColorOf(character);

            // A dark backdrop over the screen; clicking it closes the panel.
            panel = Box("AllavoHelp", holder, new Color(0f, 0f, 0f, 0.78f));
            Stretch(panel, 0f);
            // The backdrop is itself a button, so a click anywhere outside the window closes the
            // panel.
            var backdrop = panel.gameObject.AddComponent<MPButton>();
            SetField(backdrop, "allowAllEventSystems", true);
            backdrop.transition = Selectable.Transition.None;
            // No pad navigation, so the pad can't select the backdrop.
            backdrop.navigation = new Navigation { mode = Navigation.Mode.None };
            backdrop.onClick.AddListener(() => SetOpen(false));

            var frame = new GameObject("Frame", typeof(RectTransform)).GetComponent<RectTransform>();
            frame.SetParent(panel, false);
            frame.anchorMin = frame.anchorMax = frame.pivot = new Vector2(0.5f, 0.5f);
            frame.sizeDelta = new Vector2(referenceWidth, referenceHeight);
            // The frame takes the current scale at once; LateUpdate keeps it in step afterwards.
            frame.localScale = overlayRect.localScale;
            helpFrame = frame;

            // 4 units larger than the window and drawn first, so it shows as a 2-unit outline in
            // the survivor's colour.
            var edge = Rounded("Edge", frame, new Color(own.r, own.g, own.b, 0.45f), 18f);
            edge.anchorMin = edge.anchorMax = edge.pivot = new Vector2(0.5f, 0.5f);
            edge.sizeDelta = new Vector2(panelWidth + 4f, panelHeight + 4f);

            var window = Rounded("Window", frame, windowColor, 16f);
            window.anchorMin = window.anchorMax = window.pivot = new Vector2(0.5f, 0.5f);
            window.sizeDelta = new Vector2(panelWidth, panelHeight);
            // The window takes clicks, so clicks inside it never reach the backdrop behind.
            window.GetComponent<Image>().raycastTarget = true;

            // The header: a fade and a line in the survivor's colour, a faint spiral.
            Place(Picture("Band", window, Fade(), new Color(own.r, own.g, own.b, 0.2f)).rectTransform, 0f, 0f, panelWidth, headerHeight);
            // A 2-unit line at the header's foot, inset by the pad on both sides.
            Place(Box("Line", window, new Color(own.r, own.g, own.b, 0.35f)), pad, headerHeight - 1f, panelWidth - pad * 2f, 2f);

            var headerClip = new GameObject("HeaderClip", typeof(RectTransform), typeof(RectMask2D)).GetComponent<RectTransform>();
            headerClip.SetParent(window, false);
            // The header clip stops the spiral, placed 40 above the window and 190 tall, at the
            // header's 111-unit foot.
            Place(headerClip, 16f, 0f, 1528f, headerHeight - 1f);
            Place(Picture("Spiral", headerClip, Spiral(), new Color(own.r, own.g, own.b, 0.07f)).rectTransform, 1210f, -40f, 190f, 190f);

            // The portrait, 72 square at x 28, ends at 100; the texts start at 120, a 20 gap to
            // its right.
            Portrait(window, character, 28f, 20f, 72f, false);

            var allavo = Label("Allavo", window, buttonText, 17f, own, TextAlignmentOptions.Left);
            allavo.fontStyle = FontStyles.Bold;
            allavo.characterSpacing = 14f;
            Place(allavo.rectTransform, 120f, 18f, 400f, pad);

            // A 40-point bold title with the survivor's name.
            var title = Label("Title", window, NameOf(character), 40f, Color.white, TextAlignmentOptions.Left);
            title.fontStyle = FontStyles.Bold;
            Place(title.rectTransform, 120f, 38f, 1252f, 46f);

            // Auto-sized between 14 and 17 on one line, so long wording shrinks rather than wraps.
            var subtitle = Label("Subtitle", window, AllavoBook.Pick("Regalos de equipo · cada shinobi da algo a todos sus aliados, sin pulsar nada", "Team gifts · each shinobi gives something to all his allies, with nothing to press"), 17f, dimText, TextAlignmentOptions.Left);
            subtitle.enableAutoSizing = true;
            subtitle.fontSizeMin = 14;
            subtitle.fontSizeMax = 17;
            subtitle.enableWordWrapping = false;
            Place(subtitle.rectTransform, 121f, 82f, 952f, pad);

            var close = Rounded("Close", window, Color.white, 12f);
            // The close button sits at 1488–1536, the window's 1560 less the 24 pad.
            Place(close, 1488f, 30f, 48f, 48f);
            var closing = close.gameObject.AddComponent<MPButton>();
            SetField(closing, "allowAllEventSystems", true);
            // The rounded box is the tinted graphic, and Clickable turns its raycasts back on.
            closing.targetGraphic = Clickable(close);
            var colors = closing.colors;
            colors.normalColor = new Color(0.17f, 0.155f, 0.165f, 1f);
            // The pad's selection leaves the colour as normal; hover and press use the survivor's
            // colour at 85% and 60%.
            colors.selectedColor = colors.normalColor;
            colors.highlightedColor = new Color(own.r * 0.85f, own.g * 0.85f, own.b * 0.85f, 1f);
            colors.pressedColor = new Color(own.r * 0.6f, own.g * 0.6f, own.b * 0.6f, 1f);
            closing.colors = colors;
            closing.onClick.AddListener(() => SetOpen(false));
            // Outside pad navigation; the pad closes the panel through PadInput instead.
            closing.navigation = new Navigation { mode = Navigation.Mode.None };
            // FocusButton falls back to it when no row is selected.
            closeButton = closing;

            var cross = Label("X", close, "X", pad, Color.white, TextAlignmentOptions.Center);
            cross.fontStyle = FontStyles.Bold;
            Stretch(cross.rectTransform, 0f);

            // The gift switch's right edge is 1214 when a tutorial button takes 1226–1476, and
            // 1476 otherwise, leaving a 12 gap either way.
            bool tutorial = AllavoTutorialBook.Has(character);
            if (tutorial) BuildReplayButton(window, character, own);
            BuildGiftSwitch(window, tutorial ? 1214f : 1476f);

            float top = 128f;
            // 880 − 128 − 24 = 728, the height ShowGift and ShowBond fall back to.
            float height = panelHeight - top - pad;
            BuildList(window, character, top, height);

            detail = Rounded("Detail", window, paneColor, 12f);
            // 480 = 24 + 440 + 16, and 1056 = 1560 − 480 − 24, so the detail pane fills the rest
            // of the row.
            Place(detail, 480f, top, 1056f, height);

            // The pair last looked at for this survivor, or the first row.
            picked.TryGetValue(character, out var last);
            // If the survivor's earlier pick is no longer listed, the first row is used; with no
            // rows, nothing is selected.
            var first = rows.Find(row => row.partner == last) ?? (rows.Count > 0 ? rows[0] : null);
            // Cleared so Select does not skip the partner that was selected in the panel just
            // destroyed.
            selected = null;
            if (first != null) Select(first.partner);

            // When the panel is rebuilt under a pad, the pad moves onto the new panel's row, since
            // the old buttons are gone.
            if (padSystem) padSystem.SetSelectedGameObject(FocusButton().gameObject);
            SetLayer(panel);
        }

        /// <summary>
        /// Adds the tutorial button beside the close button, tinted in the survivor's colour like
        /// it.
        /// </summary>
        void BuildReplayButton(RectTransform window, string character, Color own)
        {
            var box = Rounded("Tutorial", window, Color.white, 12f);
            Place(box, 1226f, 30f, 250f, 48f);
            var replay = box.gameObject.AddComponent<MPButton>();
            SetField(replay, "allowAllEventSystems", true);
            replay.targetGraphic = Clickable(box);
            var colors = replay.colors;
            colors.normalColor = new Color(0.17f, 0.155f, 0.165f, 1f);
            colors.selectedColor = colors.normalColor;
            colors.highlightedColor = new Color(own.r * 0.85f, own.g * 0.85f, own.b * 0.85f, 1f);
            colors.pressedColor = new Color(own.r * 0.6f, own.g * 0.6f, own.b * 0.6f, 1f);
            replay.colors = colors;
            // No pad navigation; with a pad the Ready action replays the tutorial through
            // PadInput.
            replay.navigation = new Navigation { mode = Navigation.Mode.None };

            // Auto-sized between 11 and 17 on one line; SetReplayLabel adds the glyph and swaps
            // the text each frame.
            var text = Label("TutorialText", box, AllavoBook.Pick("VER TUTORIAL", "SHOW TUTORIAL"), 17f, Color.white, TextAlignmentOptions.Center);
            text.fontStyle = FontStyles.Bold;
            text.characterSpacing = 4f;
            text.enableAutoSizing = true;
            text.fontSizeMin = 11;
            text.fontSizeMax = 17;
            text.enableWordWrapping = false;
            Stretch(text.rectTransform, 6f);
            replayLabel = text;
            // A fresh panel shows the prompt again, not the confirmation.
            replayDone = false;

            // Captures the survivor the panel was built for.
            replay.onClick.AddListener(() => ReplayTutorial(character));
        }

        /// <summary>The switch that turns receiving other players' gifts on and off.</summary>
        void BuildGiftSwitch(RectTransform window, float right)
        {
            // With no config entry, gifts count as received.
            bool receives = AllavoPlugin.receiveGifts == null || AllavoPlugin.receiveGifts.Value;
            var green = new Color(0.35f, 0.85f, 0.45f);

            var box = Rounded("GiftSwitch", window, Color.white, 20f);
            // right is the switch's right edge; the box is 250 wide.
            Place(box, right - 250f, 32f, 250f, 44f);
            var toggle = box.gameObject.AddComponent<MPButton>();
            SetField(toggle, "allowAllEventSystems", true);
            toggle.targetGraphic = Clickable(box);
            var colors = toggle.colors;
            // Green backgrounds when receiving, neutral grey when not; the pressed colour is the
            // same either way.
            colors.normalColor = receives ? new Color(0.12f, 0.2f, 0.14f, 1f) : new Color(0.17f, 0.155f, 0.165f, 1f);
            colors.selectedColor = colors.normalColor;
            colors.highlightedColor = receives ? new Color(0.16f, 0.28f, 0.19f, 1f) : new Color(0.24f, 0.22f, 0.23f, 1f);
            colors.pressedColor = new Color(0.1f, 0.1f, 0.1f, 1f);
            toggle.colors = colors;
            toggle.navigation = new Navigation { mode = Navigation.Mode.None };

            // An 18-unit ring with a hole inset 2.5, and a dot inset 5 only when on.
            var ring = Rounded("Ring", box, receives ? green : new Color(0.45f, 0.43f, 0.43f, 1f), 9f);
            Place(ring, 12f, 13f, 18f, 18f);
            Stretch(Rounded("Hole", ring, new Color(0.08f, 0.075f, 0.08f, 1f), 7f), 2.5f);
            if (receives) Stretch(Rounded("Dot", ring, green, 5f), 5f);

            var text = Label("SwitchText", box, AllavoBook.Pick(receives ? "RECIBO REGALOS" : "SIN REGALOS", receives ? "RECEIVING GIFTS" : "NO GIFTS"), 17f, receives ? Color.Lerp(green, Color.white, 0.5f) : dimText, TextAlignmentOptions.Left);
            text.fontStyle = FontStyles.Bold;
            text.characterSpacing = 3f;
            text.enableAutoSizing = true;
            text.fontSizeMin = 13;
            text.fontSizeMax = 17;
            text.enableWordWrapping = false;
            Place(text.rectTransform, 40f, 0f, 200f, 44f);

            toggle.onClick.AddListener(() =>
            {
                // Flips the stored setting when the config exists; without it the switch still
                // rebuilds but nothing changes.
                if (AllavoPlugin.receiveGifts != null) AllavoPlugin.receiveGifts.Value = !AllavoPlugin.receiveGifts.Value;
                // The new choice is sent after the setting changes.
                AllavoGifts.SendChoice();
                Util.PlaySound("Play_UI_menuClick", RoR2Application.instance.gameObject);
                string current = shown;
                shown = null;
                // Rebuilt for the same survivor so every colour and line reflects the new state;
                // picked keeps the same row selected.
                if (current != null) Rebuild(current);
            });
        }

        /// <summary>This survivor first if it gives a gift, then every other released shinobi that does.</summary>
        static List<string> GiversOf(string character)
        {
            // The chosen survivor comes first only if ours and giving a gift, then every other
            // released giver in Allavo.characters order. A survivor that isn't ours gets only the
            // others.
            var givers = new List<string>();
            if (Ours(character) && AllavoBook.gifts.ContainsKey(character)) givers.Add(character);
            foreach (var other in Allavo.characters)
                if (other != character && Array.IndexOf(Allavo.released, other) >= 0 && AllavoBook.gifts.ContainsKey(other)) givers.Add(other);
            return givers;
        }

        /// <summary>The detail pane for one giver's gift.</summary>
        void ShowGift(string character, string giver)
        {
            // The pane is emptied before it is drawn again. ToArray takes a snapshot first, so
            // destroying children doesn't disturb the loop.
            foreach (var child in detail.Cast<Transform>().ToArray()) Destroy(child.gameObject);

            // Falls back to 1056x728, the size Rebuild gives the pane, if its rect is not laid out
            // yet.
            float width = detail.rect.width > 1f ? detail.rect.width : 1056f;
            float height = detail.rect.height > 1f ? detail.rect.height : 728f;
            var giverColor = ColorOf(giver);
            bool own = giver == character;
            bool receives = AllavoPlugin.receiveGifts == null || AllavoPlugin.receiveGifts.Value;
            // hidden means ShownGift returned false; gift then supplies no name or text of its
            // own.
            bool hidden = !AllavoBook.ShownGift(giver, out var gift);

            // The giver's colour fades across the top three quarters of the pane, behind the
            // portrait and titles.
            Place(Picture("Fade", detail, Fade(), new Color(giverColor.r, giverColor.g, giverColor.b, 0.22f)).rectTransform, 0, 0, width * 0.75f, 178);
            Place(Picture("Spiral", detail, Spiral(), new Color(giverColor.r, giverColor.g, giverColor.b, 0.06f)).rectTransform, width - 230, -30, 220, 220);

            Portrait(detail, giver, 32, 28, 120, false);
            float textLeft = 180;
            // The giver's own survivor gets "your gift" wording, and anyone else the giver's name
            // in capitals.
            var from = Label("From", detail, own
                ? AllavoBook.Pick("TU REGALO · lo das a todos tus aliados", "YOUR GIFT · you give it to all your allies")
                : AllavoBook.Pick("REGALO DE " + NameOf(giver).ToUpperInvariant(), NameOf(giver).ToUpperInvariant() + "'S GIFT"),
                16f, Color.Lerp(giverColor, Color.white, 0.25f), TextAlignmentOptions.Left);
            from.fontStyle = FontStyles.Bold;
            from.characterSpacing = 5f;
            Place(from.rectTransform, textLeft, 40, width - textLeft - 32, pad);

            // The gift's name when there is one, else "coming soon" if hidden, else the giver's
            // name.
            var giftName = Label("GiftName", detail, gift.Item1 != null ? gift.Item1.Now : (hidden ? AllavoBook.Pick("Próximamente", "Coming soon") : NameOf(giver)), 44f, Color.white, TextAlignmentOptions.Left);
            giftName.fontStyle = FontStyles.Bold;
            giftName.enableAutoSizing = true;
            giftName.fontSizeMin = 26;
            giftName.fontSizeMax = 44;
            giftName.enableWordWrapping = false;
            Place(giftName.rectTransform, textLeft, 66, width - textLeft - 32, 56);

            Place(Label("Giver", detail, NameOf(giver), 20f, dimText, TextAlignmentOptions.Left).rectTransform, textLeft, 122, width - textLeft - 32, 28);

            float cardTop = 190;
            var card = Rounded("Card", detail, cardColor, 12);
            Place(card, 32, cardTop, width - 64, 210);

            // The giver's colour down the card's edge.
            Place(Rounded("Bar", card, giverColor, 3), 0, 16, 5, 178);

            // Hidden gifts get the dim "revealed later" line; a shown gift with no text leaves the
            // card empty.
            var what = Label("What", card, gift.Item2 != null ? gift.Item2.Now : (hidden ? AllavoBook.Pick("Su regalo se desvelará cuando salga.", "Their gift will be revealed when they come out.") : ""), 26f, hidden ? dimText : textColor, TextAlignmentOptions.MidlineLeft);
            what.enableAutoSizing = true;
            what.fontSizeMin = 16;
            what.fontSizeMax = 27;
            what.lineSpacing = 6;
            Place(what.rectTransform, 26, 20, width - 64 - 52, 170);

            // 190 + 224 = 414, just under the 210-tall card.
            cardTop += 224;
            // Three cases: your own gift reaches everyone; another's reaches you only while
            // receiving is on; when it is off, the line says so in a warning colour.
            var who = own
                ? AllavoBook.Pick("<b>PARA</b>  todos tus aliados, jueguen con el personaje que jueguen (también los del juego base y otros mods).", "<b>FOR</b>  all your allies, whatever they play (vanilla and other mods' survivors too).")
                : receives
                    ? AllavoBook.Pick("<b>TE LLEGA</b>  si juegas con alguien que lleve a " + NameOf(giver) + ".", "<b>REACHES YOU</b>  when someone in your team plays " + NameOf(giver) + ".")
                    : AllavoBook.Pick("<b>NO TE LLEGA</b>  has desactivado recibir regalos (arriba a la derecha).", "<b>DOESN'T REACH YOU</b>  you've switched the gifts off (top right).");
            var recipient = Label("Who", detail, who, 18f, own || receives ? textColor : new Color(0.9f, 0.55f, 0.45f), TextAlignmentOptions.Left);
            recipient.enableAutoSizing = true;
            recipient.fontSizeMin = 13;
            recipient.fontSizeMax = 18;
            Place(recipient.rectTransform, 34, cardTop, width - 68, 30);

            // 414 + 44 = 458, where the strip may start.
            cardTop += 44;
            // The pair's combined technique or team-up, as a strip at the bottom.
            var bond = AllavoDirector.combosEnabled && Ours(character) && !own ? AllavoBook.Of(character, giver) : null;
            // With a height of 728 this is min(728 − 458 − 24, 130) = 130; a pane under 572 tall
            // leaves less than 90, and the strip is skipped.
            float situationHeight = Mathf.Min(height - cardTop - pad, 130f);
            if (situationHeight < 90) return;
            // Pinned to the bottom: 728 − 24 − 130 = 574.
            cardTop = height - pad - situationHeight;
            var situation = Rounded("Combo", detail, new Color(cardColor.r, cardColor.g, cardColor.b, 0.7f), 12);
            Place(situation, 32, cardTop, width - 64, situationHeight);
            // The combo key's name, as AllavoPad.Label gives it, for the combined-technique
            // heading.
            var key = AllavoPad.Label(AllavoPlugin.comboKey.Value.MainKey.ToString(), false);

            // Team-ups are looked up only for our own survivors and another giver, never for one's
            // own gift.
            var team = Ours(character) && !own ? AllavoReactions.Between(character, giver) : null;
            // First that applies wins: a team-up, then a bond with a combo, then whether team-ups
            // are active, else combined techniques are switched off.
            string heading = team != null
                ? AllavoBook.Pick("<color=" + orangeHex + "><b>TEAM-UP</b></color> <color=#8C8785>· sin botones: sale solo al juntar vuestras técnicas</color>", "<color=" + orangeHex + "><b>TEAM-UP</b></color> <color=#8C8785>· no key: it happens when your techniques meet</color>")
                : bond != null && bond.combo != null
                    ? AllavoBook.Pick("<color=" + orangeHex + "><b>COMBINADA</b></color> <color=#8C8785>· " + key + " los dos a la vez · se renovarán pronto</color>", "<color=" + orangeHex + "><b>COMBINED</b></color> <color=#8C8785>· " + key + " together · to be renewed soon</color>")
                    : AllavoReactions.Active
                        ? AllavoBook.Pick("<color=" + orangeHex + "><b>TEAM-UPS</b></color> <color=#8C8785>· esta pareja aún no tiene</color>", "<color=" + orangeHex + "><b>TEAM-UPS</b></color> <color=#8C8785>· none for this pair yet</color>")
                        : AllavoBook.Pick("<color=" + orangeHex + "><b>COMBINADAS</b></color> <color=#8C8785>· desactivadas por ahora</color>", "<color=" + orangeHex + "><b>COMBINED TECHNIQUES</b></color> <color=#8C8785>· switched off for now</color>");
            var situationHead = Label("ComboHeading", situation, heading, 16f, textColor, TextAlignmentOptions.Left);
            situationHead.characterSpacing = 1;
            Place(situationHead.rectTransform, 22, 12, width - 64 - 44, pad);

            // The body follows the same order as the heading above.
            string situationBody = team != null
                ? "<b>" + team.name.Now + "</b>: " + team.recipe.Now
                : bond != null && bond.combo != null
                    ? "<b>" + bond.comboName.Now + "</b>: " + bond.combo.Now
                    : AllavoReactions.Active
                        ? AllavoBook.Pick("Las técnicas de pareja vuelven poco a poco como team-ups: dos técnicas que se juntan en el mundo y cambian. Las primeras: Madara y Hashirama, Zabuza y Haku, Taka y el Sabio.", "The pair techniques come back bit by bit as team-ups: two techniques meeting in the world and changing. The first: Madara and Hashirama, Zabuza and Haku, Taka and the Sage.")
                        : AllavoBook.Pick("Las técnicas de pareja vuelven más adelante, nuevas: menos y mucho más espectaculares.", "The pair techniques come back later, new: fewer and far more spectacular.");
            var situationBodyText = Label("ComboText", situation, situationBody, 17f, dimText, TextAlignmentOptions.TopLeft);
            situationBodyText.enableAutoSizing = true;
            situationBodyText.fontSizeMin = 12;
            situationBodyText.fontSizeMax = 17;
            Place(situationBodyText.rectTransform, 22, 42, width - 64 - 44, situationHeight - rowPortrait);
        }

        /// <summary>The scrolling list of givers on the panel's left.</summary>
        void BuildList(RectTransform window, string character, float top, float height)
        {
            // Rounded pane on the window's left, under the header.
            var list = Rounded("List", window, paneColor, 12);
            Place(list, pad, top, listWidth, height);

            // Every giver becomes a row with the bond flag set, so none of the list's portraits
            // are greyed.
            var givers = GiversOf(character).ConvertAll(giver => (giver, bond: true));

            var heading = Label("Heading", list, AllavoBook.Pick("REGALOS", "GIFTS"), 15f, dimText, TextAlignmentOptions.Left);
            heading.fontStyle = FontStyles.Bold;
            heading.characterSpacing = 6;
            Place(heading.rectTransform, 20, 14, 240, 22);
            // The count is the number of givers, with the same text in both languages.
            Place(Label("Count", list, AllavoBook.Pick(givers.Count + " shinobi", givers.Count + " shinobi"), 15f, dimText, TextAlignmentOptions.Right).rectTransform, 220, 14, 200, 22);

            listViewport = new GameObject("Viewport", typeof(RectTransform)).GetComponent<RectTransform>();
            listViewport.SetParent(list, false);
            // 10 in from the pane and 46 down, below the heading; 420 wide, and 672 tall for a
            // pane of 728.
            Place(listViewport, buttonGap, 46, listWidth - 20, height - 56);
            listViewport.gameObject.AddComponent<RectMask2D>();
            listViewport.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0); // a mask needs graphics

            listContent = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
            listContent.SetParent(listViewport, false);
            // Anchored to the top and stretched across, so scrolling moves it up through
            // anchoredPosition.y.
            listContent.anchorMin = new Vector2(0, 1);
            listContent.anchorMax = new Vector2(1, 1);
            listContent.pivot = new Vector2(0.5f, 1);
            listContent.anchoredPosition = Vector2.zero;
            // Rows at the 82 stride less the last gap: 5 givers give 5 × 82 − 8 = 402; no givers
            // give 0.
            listContent.sizeDelta = new Vector2(0, Mathf.Max(0, givers.Count * (rowHeight + rowGap) - rowGap));

            var scroll = listViewport.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = listViewport;
            scroll.content = listContent;
            scroll.horizontal = false;
            scroll.vertical = true;
            // Clamped with no inertia, so the list stops at its ends and stands still where InView
            // leaves it.
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.inertia = false;
            scroll.scrollSensitivity = 40;

            // Rows are built in giver order, and each row's index sets its position and scroll
            // target.
            for (int i = 0; i < givers.Count; i++)
                rows.Add(BuildRow(givers[i].giver, i, givers[i].bond, character));

            // Up and down move between the rows.
            for (int i = 0; i < rows.Count; i++)
                rows[i].button.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = i > 0 ? rows[i - 1].button : null,
                    selectOnDown = i < rows.Count - 1 ? rows[i + 1].button : null
                };
        }

        /// <summary>
        /// One list row: a rounded back that is the button, a colour bar, portrait, name and gift
        /// line.
        /// </summary>
        Row BuildRow(string partner, int index, bool bond, string character)
        {
            var row = new Row { partner = partner, index = index, bond = bond };
            float width = listWidth - 20f;

            var back = Rounded("Row " + partner, listContent, rowColor, 10f);
            // The row's top is its index times 82.
            Place(back, 0f, index * (rowHeight + rowGap), width, rowHeight);
            row.back = back.GetComponent<Image>();
            row.back.raycastTarget = true;
            row.button = back.gameObject.AddComponent<MPButton>();
            SetField(row.button, "allowAllEventSystems", true);
            // No state transition, since Highlight sets the row's colour by hand.
            row.button.transition = Selectable.Transition.None;
            row.button.targetGraphic = row.back;
            // Click and AllavoRow's selected both call Select, which ignores a row already
            // selected.
            row.button.onClick.AddListener(() => Select(partner));

            var events = back.gameObject.AddComponent<AllavoRow>();
            events.selected = () => Select(partner);
            // Hover only changes colour; the detail pane follows selection, not hover.
            events.hover = on =>
            {
                row.hovered = on;
                Highlight(row);
            };

            var color = ColorOf(partner);
            var bar = Rounded("Bar", back, color, 3f);
            Place(bar, 0f, 12f, 5f, 50f);
            // The colour bar is kept to be shown only on the selected row.
            row.bar = bar.gameObject;

            // Grey when the row is not a bond.
            Portrait(back, partner, 14f, 10f, rowPortrait, !bond);

            float left = 82f;
            // Auto-sized 16 to 22 on one line, dim when not a bond.
            var nameLabel = Label("Name", back, NameOf(partner), 22f, bond ? Color.white : dimText, TextAlignmentOptions.Left);
            nameLabel.fontStyle = FontStyles.Bold;
            nameLabel.enableAutoSizing = true;
            nameLabel.fontSizeMin = 16;
            nameLabel.fontSizeMax = 22;
            nameLabel.enableWordWrapping = false;
            Place(nameLabel.rectTransform, left, 13f, width - left - 14f, 28f);

            // The return value is ignored; gift alone decides the line.
            AllavoBook.ShownGift(partner, out var gift);
            string line = gift.Item1 != null ? gift.Item1.Now : AllavoBook.Pick("Regalo próximamente", "Gift coming soon");
            // The survivor's own row is prefixed so it reads as their own gift.
            if (partner == character) line = AllavoBook.Pick("Tu regalo · ", "Your gift · ") + line;
            var bondLabel = Label("Bond", back, line, 16f, gift.Item1 != null ? Color.Lerp(color, Color.white, 0.25f) : new Color(dimText.r, dimText.g, dimText.b, 0.8f), TextAlignmentOptions.Left);
            bondLabel.fontStyle = FontStyles.Italic;
            bondLabel.enableWordWrapping = false;
            // Long gift names are cut with an ellipsis instead of wrapping.
            bondLabel.overflowMode = TextOverflowModes.Ellipsis;
            Place(bondLabel.rectTransform, left, 44f, width - left - 14f, 22f);

            // The first colouring, with no selection yet.
            Highlight(row);
            return row;
        }

        /// <summary>Colours a row for being selected, hovered or neither.</summary>
        void Highlight(Row row)
        {
            // Skipped for a row whose back is already destroyed.
            if (row == null || !row.back) return;

            bool hot = row.partner == selected;
            var partnerColor = ColorOf(row.partner);
            // The selected row is tinted 16% towards its partner's colour and wins over hover.
            row.back.color = hot ? Color.Lerp(rowColor, partnerColor, 0.16f) : (row.hovered ? rowHover : rowColor);
            if (row.bar) row.bar.SetActive(hot);
        }

        /// <summary>Selects a pair and shows it in the detail pane.</summary>
        void Select(string partner)
        {
            // Skipped for a null or already selected partner, before the pane exists, or when no
            // survivor is shown.
            if (partner == null || partner == selected || !detail || shown == null) return;

            selected = partner;
            // Remembered per survivor, so reopening the panel returns to this row.
            picked[shown] = partner;

            // Every row is recoloured, so the one selected before loses its tint and bar.
            foreach (var row in rows) Highlight(row);
            var chosen = rows.Find(row => row.partner == partner);
            if (chosen != null) InView(chosen);

            // Allavo.pairHalves decides between the bond view and the single-gift view.
            if (Allavo.pairHalves) ShowBond(shown, partner);
            else ShowGift(shown, partner);
            // The pane's new children join the holder's layer.
            SetLayer(detail);
        }

        /// <summary>Scrolls the list least far to bring a row into view.</summary>
        void InView(Row row)
        {
            if (!listViewport || !listContent) return;

            // The row stride is rowHeight plus rowGap, 82. Example: a 672 viewport and row 9 give
            // a top of 738 and a bottom of 812; from position 0, the bottom is past 672, so the
            // list scrolls to 140.
            float top = row.index * (rowHeight + rowGap), bottom = top + rowHeight;
            float span = listViewport.rect.height;
            float position = listContent.anchoredPosition.y;
            if (top < position) position = top;
            else if (bottom > position + span) position = bottom - span;
            // Kept between 0 and the content height less the view: 10 rows give 812 − 672 = 140 at
            // most.
            listContent.anchoredPosition = new Vector2(0, Mathf.Clamp(position, 0, Mathf.Max(0, listContent.sizeDelta.y - span)));
        }

        /// <summary>The button the panel hands the gamepad to: the selected pair's row.</summary>
        MPButton FocusButton()
        {
            var focused = rows.Find(row => row.partner == selected);
            // The selected row's button, else the close button; null before any panel has been
            // built.
            return focused != null && focused.button ? focused.button : closeButton;
        }

        /// <summary>The detail pane for a pair: both gifts side by side and their combined technique.</summary>
        void ShowBond(string character, string partner)
        {
            // Emptied first, as in ShowGift.
            foreach (var child in detail.Cast<Transform>().ToArray()) Destroy(child.gameObject);

            float width = detail.rect.width > 1f ? detail.rect.width : 1056f;
            float height = detail.rect.height > 1f ? detail.rect.height : 728f;
            var mine = ColorOf(character);
            var theirs = ColorOf(partner);
            // Only a released partner can have a bond; otherwise the pane shows "coming soon".
            var bond = Array.IndexOf(Allavo.released, partner) >= 0 ? AllavoBook.Of(character, partner) : null;

            Place(Picture("Left", detail, Fade(), new Color(mine.r, mine.g, mine.b, 0.18f)).rectTransform, 0f, 0f, width * 0.6f, 178f);
            var right = Picture("Right", detail, Fade(), new Color(theirs.r, theirs.g, theirs.b, 0.18f));
            // A negative uv width flips the fade, so the partner's colour is strongest at the
            // right edge.
            right.uvRect = new Rect(1f, 0f, -1f, 1f);
            Place(right.rectTransform, width * 0.4f, 0f, width * 0.6f, 178f);

            Portrait(detail, character, 36f, 30f, 116f, false);
            // Portraits face each other at both ends; the partner's is grey without a bond.
            Portrait(detail, partner, width - 36f - 116f, 30f, 116f, bond == null);

            // 176 = 36 + 116 + 24, so the centred titles clear both portraits.
            float inset = 176f;
            var bondName = Label("BondName", detail, bond != null ? bond.name.Now : AllavoBook.Pick("Lazo próximamente", "Bond coming soon"), 40f, bond != null ? Color.white : dimText, TextAlignmentOptions.Center);
            bondName.fontStyle = FontStyles.Bold;
            bondName.enableAutoSizing = true;
            bondName.fontSizeMin = 26;
            bondName.fontSizeMax = 40;
            bondName.enableWordWrapping = false;
            Place(bondName.rectTransform, inset, 46f, width - inset * 2f, 52f);

            // Each name in its own colour, joined by a dim cross, using hex codes from
            // ColorUtility.
            string pair = "<color=#" + ColorUtility.ToHtmlStringRGB(mine) + ">" + NameOf(character) + "</color>  <color=#8C8785>×</color>  <color=#" + ColorUtility.ToHtmlStringRGB(theirs) + ">" + NameOf(partner) + "</color>";
            var pairLabel = Label("Pair", detail, pair, 20f, textColor, TextAlignmentOptions.Center);
            pairLabel.fontStyle = FontStyles.Bold;
            Place(pairLabel.rectTransform, inset, 104f, width - inset * 2f, 28f);

            // Without a bond, only the names and a "coming soon" card are shown.
            if (bond == null)
            {
                var soon = Rounded("Soon", detail, cardColor, 12f);
                Place(soon, 32f, 218f, width - 64f, 170f);
                var soonText = Label("Text", soon, AllavoBook.Pick("Su lazo llegará en una próxima actualización.\n<size=70%><color=#8C8785>Pasiva y combinada nuevas para esta pareja.</color></size>", "Their bond comes in a future update.\n<size=70%><color=#8C8785>A new passive and combined technique for this pair.</color></size>"), pad, textColor, TextAlignmentOptions.Center);
                soonText.fontStyle = FontStyles.Italic;
                Stretch(soonText.rectTransform, 20f);
                return;
            }

            float top = 196f;
            var passive = Label("PassiveLabel", detail, AllavoBook.Pick("<color=#F2A040><b>REGALOS</b></color>  <color=#8C8785>· lo que cada uno da a todos sus aliados, sin pulsar nada</color>", "<color=#F2A040><b>GIFTS</b></color>  <color=#8C8785>· what each gives every ally, with nothing to press</color>"), 18f, textColor, TextAlignmentOptions.Left);
            passive.characterSpacing = 1f;
            Place(passive.rectTransform, 34f, top, width - 68f, 26f);

            top += 34f;
            // Two cards with a 16 gap: (1056 − 64 − 16) / 2 = 488 each.
            float half = (width - 64f - 16f) * 0.5f;
            // Either the bond's half for each side or each one's own gift text, decided by
            // Allavo.pairHalves.
            Half(detail, 32f, top, half, 196f, character, (Allavo.pairHalves ? bond.Half(character) : AllavoBook.GiftText(character)).Now);
            Half(detail, 32f + half + 16f, top, half, 196f, partner, (Allavo.pairHalves ? bond.Half(partner) : AllavoBook.GiftText(partner)).Now);

            top += 218f;
            var key = AllavoPad.Label(AllavoPlugin.comboKey.Value.MainKey.ToString(), false);
            // The key is drawn as a highlighted keycap inside the heading.
            var keycap = "<space=0.4em><mark=#F2A04055 padding=\"35,35,0,0\"><b>" + key + "</b></mark><space=0.4em>";
            var comboLabel = Label("ComboLabel", detail, AllavoBook.Pick("<color=#F2A040><b>COMBINADA</b></color>  <color=#8C8785>· pulsad" + keycap + "a la vez (menos de 1 s), a 30 m o menos, sin transformaros; una vez por fase</color>", "<color=#F2A040><b>COMBINED</b></color>  <color=#8C8785>· both press" + keycap + "together (within 1 s), within 30 m, untransformed; once per stage</color>"), 18f, textColor, TextAlignmentOptions.Left);
            comboLabel.characterSpacing = 1f;
            Place(comboLabel.rectTransform, 34f, top, width - 68f, 26f);

            top += 34f;
            var combo = Rounded("Combo", detail, cardColor, 12f);
            // With a height of 728: top is 196 + 34 + 218 + 34 = 482, so 728 − 482 − 28 = 218.
            float comboHeight = height - top - 28f;
            Place(combo, 32f, top, width - 64f, comboHeight);
            // A 3-unit top edge, split between the two colours.
            Place(Box("EdgeA", combo, mine), 14f, 0f, (width - 64f) * 0.5f - 14f, 3f);
            Place(Box("EdgeB", combo, theirs), (width - 64f) * 0.5f, 0f, (width - 64f) * 0.5f - 14f, 3f);

            // A bond without a combo gets "coming soon" in the card.
            if (bond.combo == null)
            {
                var soon = Label("Soon", combo, AllavoBook.Pick("Próximamente", "Coming soon"), pad, dimText, TextAlignmentOptions.Center);
                soon.fontStyle = FontStyles.Italic;
                Stretch(soon.rectTransform, 20f);
                return;
            }

            var comboName = Label("Name", combo, bond.comboName.Now, 28f, Color.white, TextAlignmentOptions.Left);
            comboName.fontStyle = FontStyles.Bold;
            comboName.enableAutoSizing = true;
            comboName.fontSizeMin = 20;
            comboName.fontSizeMax = 28;
            Place(comboName.rectTransform, pad, 18f, width - 64f - 48f, 36f);

            var comboText = Label("Text", combo, bond.combo.Now, 18f, textColor, TextAlignmentOptions.TopLeft);
            comboText.enableAutoSizing = true;
            comboText.fontSizeMin = 14;
            comboText.fontSizeMax = 21;
            comboText.lineSpacing = 4;
            Place(comboText.rectTransform, pad, 62f, width - 64f - 48f, comboHeight - 62f - 18f);
        }

        /// <summary>One side of a pair: its portrait, name and gift.</summary>
        void Half(RectTransform parent, float x, float y, float width, float height, string character, string text)
        {
            // One card of the pair: colour bar, small portrait, tinted name and gift text.
            var color = ColorOf(character);
            var card = Rounded("Half " + character, parent, cardColor, 12f);
            Place(card, x, y, width, height);
            Place(Rounded("Bar", card, color, 3f), 0f, 14f, 5f, height - 28f);
            Portrait(card, character, 18f, 16f, 46f, false);

            var nameLabel = Label("Name", card, NameOf(character), 21f, Color.Lerp(color, Color.white, 0.3f), TextAlignmentOptions.Left);
            nameLabel.fontStyle = FontStyles.Bold;
            nameLabel.enableAutoSizing = true;
            nameLabel.fontSizeMin = 15;
            nameLabel.fontSizeMax = 21;
            nameLabel.enableWordWrapping = false;
            Place(nameLabel.rectTransform, 76f, 26f, width - 76f - 16f, 28f);

            // Auto-sized between 13 and 20 so longer gifts still fit.
            var body = Label("Text", card, text, 17f, textColor, TextAlignmentOptions.TopLeft);
            body.enableAutoSizing = true;
            body.fontSizeMin = 13;
            body.fontSizeMax = 20;
            body.lineSpacing = 2;
            Place(body.rectTransform, 20f, 74f, width - 40f, height - 74f - 14f);
        }

        /// <summary>Gives the panel its own canvas, sorted above every other one in the root canvas.</summary>
        void OnTop()
        {
            // The holder's parent's canvas and its root; without one, the panel keeps its plain
            // sibling order.
            var root = holder.parent ? holder.parent.GetComponentInParent<Canvas>() : null;
            if (!root) return;
            root = root.rootCanvas;

            var own = holder.GetComponent<Canvas>();
            // One more than the highest override-sorting canvas on the same layer: a root at 0
            // with a popup at 5 puts the panel at 6.
            int order = root.sortingOrder;
            foreach (var canvas in root.GetComponentsInChildren<Canvas>(true))
                if (canvas != own && canvas.overrideSorting && canvas.sortingLayerID == root.sortingLayerID)
                    order = Mathf.Max(order, canvas.sortingOrder);

            // The canvas and raycaster are added once; later calls only raise the order.
            if (!own)
            {
                own = holder.gameObject.AddComponent<Canvas>();
                var raycaster = root.GetComponent<BaseRaycaster>();
                // Copies the root's raycaster type, or uses GraphicRaycaster, so the panel's own
                // canvas has one to take clicks.
                holder.gameObject.AddComponent(raycaster ? raycaster.GetType() : typeof(GraphicRaycaster));
            }
            own.overrideSorting = true;
            own.sortingLayerID = root.sortingLayerID;
            own.sortingOrder = order + 1;

            // Logs the sorting order and the canvases it sorted against, once per session.
            if (!loggedCanvases)
            {
                loggedCanvases = true;
                Log.Info($"Allavo help: sorting order {own.sortingOrder} in {root.name}");
                foreach (var canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
                    if (canvas.isRootCanvas || canvas.overrideSorting)
                        Log.Info($"Allavo help: canvas {canvas.name} root {canvas.isRootCanvas} layer {canvas.sortingLayerName} order {canvas.sortingOrder}");
            }
        }

        /// <summary>Puts everything under root on the holder's layer.</summary>
        void SetLayer(Transform root)
        {
            if (!root || !holder) return;
            // Includes root itself, since GetComponentsInChildren returns the root's own
            // transform.
            foreach (var child in root.GetComponentsInChildren<Transform>(true)) child.gameObject.layer = holder.gameObject.layer;
        }

        /// <summary>A character's portrait in a rounded frame of its colour, or grey.</summary>
        void Portrait(RectTransform parent, string character, float x, float y, float size, bool greyed)
        {
            // A frame in the character's colour or grey, a dark rounded back, then the icon masked
            // to the back.
            var color = ColorOf(character);
            var frame = Rounded("Portrait", parent, greyed ? new Color(0.3f, 0.29f, 0.29f, 1f) : color, size * 0.2f);
            Place(frame, x, y, size, size);

            var back = Rounded("Back", frame, new Color(0.05f, 0.04f, 0.045f, 1f), size * 0.17f);
            // Inset by 3.5% of the size, never below 2: 120 gives 4.2, and 54 gives 2.
            Stretch(back, Mathf.Max(2f, size * 0.035f));
            // The mask clips the square icon to the back's rounded shape.
            back.gameObject.AddComponent<Mask>().showMaskGraphic = true;

            var texture = PortraitOf(character);
            // Greyed icons are tinted 0.5; a character with no portrait gets an empty frame.
            if (texture) Stretch(Picture("Icon", back, texture, greyed ? new Color(0.5f, 0.5f, 0.5f, 1f) : Color.white).rectTransform, 0f);
        }

        /// <summary>
        /// Null when the character has no body prefab or the prefab has no CharacterBody.
        /// </summary>
        static CharacterBody BodyOf(string character)
        {
            var prefab = Allavo.OwnBodyPrefab(character);
            return prefab ? prefab.GetComponent<CharacterBody>() : null;
        }

        internal static string NameOf(string character)
        {
            var body = BodyOf(character);
            // Null when there is no body; the check below then stops before reading the token.
            string name = body ? Language.GetString(body.baseNameToken) : null;
            // An empty result, or one equal to the token itself, goes to the fallback names.
            if (string.IsNullOrEmpty(name) || name == body.baseNameToken) AllavoBook.fallbackNames.TryGetValue(character, out name);
            // If there is no fallback either, the character key is shown as is.
            return name ?? character;
        }

        internal static Texture PortraitOf(string character)
        {
            var body = BodyOf(character);
            return body ? body.portraitIcon : null;
        }

        /// <summary>
        /// The Image takes raycasts by default; Rounded turns them off and Clickable back on.
        /// </summary>
        internal static RectTransform Box(string name, Transform parent, Color color)
        {
            var box = new GameObject(name, typeof(RectTransform));
            box.transform.SetParent(parent, false);
            box.AddComponent<Image>().color = color;
            return (RectTransform)box.transform;
        }

        /// <summary>
        /// Turns the box's raycasts back on and returns its Image as a button's target graphic.
        /// </summary>
        static Image Clickable(RectTransform box)
        {
            var image = box.GetComponent<Image>();
            image.raycastTarget = true;
            return image;
        }

        /// <summary>A box with rounded corners of the given radius.</summary>
        internal static RectTransform Rounded(string name, Transform parent, Color color, float radius)
        {
            var box = Box(name, parent, color);
            var image = box.GetComponent<Image>();
            image.sprite = RoundedSprite();
            image.type = Image.Type.Sliced;
            // A radius under 1 is treated as 1, so the multiplier is never infinite.
            image.pixelsPerUnitMultiplier = roundedTexels / Mathf.Max(1f, radius);
            // Boxes are decoration by default; buttons call Clickable.
            image.raycastTarget = false;
            return box;
        }

        /// <summary>A white 64 px square with 16 px rounded corners, sliced at its corners.</summary>
        static Sprite RoundedSprite()
        {
            // Built once and shared by every rounded box.
            if (rounded) return rounded;

            var pixels = new Texture2D(64, 64, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "AllavoRounded" };
            var colours = new Color32[64 * 64];
            for (int row = 0; row < 64; row++)
                for (int col = 0; col < 64; col++)
                {
                    float u = col + 0.5f;
                    float v = row + 0.5f;
                    // The nearest point on the inner square 16–48; inside that square the distance
                    // is 0.
                    float nearestU = Mathf.Clamp(u, roundedTexels, 64f - roundedTexels);
                    float nearestV = Mathf.Clamp(v, roundedTexels, 64f - roundedTexels);
                    float distance = Mathf.Sqrt((u - nearestU) * (u - nearestU) + (v - nearestV) * (v - nearestV));
                    // Alpha is 1 within 16 of the inner square and 0 past it, with a half-texel
                    // edge: the corner texel (0.5, 0.5) is 21.9 away, so it is clear, and (10.5,
                    // 32.5) is 5.5 away, so it is solid.
                    colours[row * 64 + col] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(roundedTexels - distance + 0.5f) * 255f));
                }
            pixels.SetPixels32(colours);
            pixels.Apply();

            // A 16-texel border on every side, so slicing stretches only the middle and keeps the
            // corners round.
            rounded = Sprite.Create(pixels, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(roundedTexels, roundedTexels, roundedTexels, roundedTexels));
            rounded.name = "AllavoRounded";
            return rounded;
        }

        TextMeshProUGUI Label(string name, Transform parent, string text, float size, Color color, TextAlignmentOptions alignment)
        {
            var owner = new GameObject(name, typeof(RectTransform));
            owner.transform.SetParent(parent, false);
            var label = owner.AddComponent<TextMeshProUGUI>();
            // The lobby's font when Start found one.
            if (font) label.font = font;
            label.text = text;
            label.fontSize = size;
            label.color = color;
            label.alignment = alignment;
            // Labels wrap by default; single-line labels turn it off after creation.
            label.enableWordWrapping = true;
            // Labels never take clicks, so they don't block the buttons under them.
            label.raycastTarget = false;
            return label;
        }

        /// <summary>Places a rect by its top-left corner, y measured downward.</summary>
        internal static void Place(RectTransform rect, float x, float y, float width, float height)
        {
            // Anchor and pivot at the parent's top-left, so x and y read like screen layout.
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
            // y is negated, since Unity's y points up: Place(r, 20, 14, ...) gives
            // anchoredPosition (20, −14).
            rect.anchoredPosition = new Vector2(x, -y);
            rect.sizeDelta = new Vector2(width, height);
        }

        /// <summary>Fills the parent, less an inset on every side.</summary>
        internal static void Stretch(RectTransform rect, float inset)
        {
            // Anchored to all four corners, so the rect follows the parent's size.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(inset, inset);
            rect.offsetMax = new Vector2(-inset, -inset);
        }

        /// <summary>
        /// One entry in the giver list, kept so selection, hover and scrolling can reach it.
        /// </summary>
        class Row
        {
            /// <summary>
            /// The giver's character key; Select and picked match on it.
            /// </summary>
            public string partner;
            /// <summary>
            /// Position in the list, for its place and for InView.
            /// </summary>
            public int index;
            /// <summary>
            /// False greys the row's portrait and name.
            /// </summary>
            public bool bond;
            public MPButton button;
            public Image back;
            public GameObject bar;
            /// <summary>
            /// Set by AllavoRow's hover callback; Highlight uses it only when the row is not
            /// selected.
            /// </summary>
            public bool hovered;
        }
    }
}
