/*
 * Draws a screen-space scroll that unrolls from the right edge of the screen and lists one row per
 * line of a tutorial page, with a key cap or spiral on the left and a red seal on the right. Build
 * must run once, right after the component is added, because Update relies on the canvas group,
 * clip and bottom roll that Build creates. Each frame, Update moves through Opening, Open and
 * Closing. Layout, SetRowAlpha and Stamps animate the sheet, row ink and seals, and the object
 * destroys itself when closing ends. Other code calls Stamped when a technique is learned and may
 * call Close at any time.
 */
using System;
using System.Collections.Generic;
using Rewired;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DravaRio
{
    // El Manual del Shinobi: un pergamino de madera que se despliega en cuanto nace el
    // personaje y te va marcando el sellito en cada técnica que aprendes.
    public class AllavoScroll : MonoBehaviour
    {
        // ---------------------------------------------------------------------
        private const float width = 540f, rollHeight = 30f;
        /// <summary>
        /// The full sheet is header plus one band per row plus footer; for three rows that is 92 +
        /// 3 × 84 + 60 = 404 units.
        /// </summary>
        private const float sheetWidth = 520f, headerHeight = 92f, rowHeight = 84f, footerHeight = 60f;
        /// <summary>
        /// With matchWidthOrHeight at 0.5, the canvas scales by a blend of the width and height
        /// ratios against 1920×1080.
        /// </summary>
        private const float referenceWidth = 1920f, referenceHeight = 1080f;
        /// <summary>
        /// Seconds of unscaled time. Opening lasts openTime + rows × rowDelay + rowFade, so three
        /// rows open in 0.6 + 0.36 + 0.25 = 1.21 s.
        /// </summary>
        private const float openTime = 0.6f, rowDelay = 0.12f, rowFade = 0.25f, closeTime = 0.5f;

        public CharacterBody body;

        // -- Aspecto -----------------------------------------------------------
        private static readonly Color paper = new Color(0.93f, 0.86f, 0.69f, 1f);
        private static readonly Color shade = new Color(0.45f, 0.30f, 0.12f, 0.32f);
        private static readonly Color ink = new Color(0.20f, 0.12f, 0.07f, 1f);
        private static readonly Color dimInk = new Color(0.36f, 0.25f, 0.15f, 1f);
        private static readonly Color wood = new Color(0.33f, 0.19f, 0.10f, 1f);
        private static readonly Color woodLight = new Color(0.56f, 0.37f, 0.20f, 1f);
        private static readonly Color cap = new Color(0.27f, 0.16f, 0.09f, 1f);
        private static readonly Color capText = new Color(0.97f, 0.92f, 0.80f, 1f);

        // -- Estado ------------------------------------------------------------
        private string character;
        private TMP_FontAsset font;
        /// <summary>
        /// Opening is the enum's first value, so a new scroll starts opening without any explicit
        /// assignment.
        /// </summary>
        private Phase phase;
        /// <summary>
        /// Seconds since the scroll was built, reset only by Close; Opening, Closing and
        /// SetRowAlpha all read it.
        /// </summary>
        private float age;
        /// <summary>
        /// Grows only while in the Open phase and is checked against the auto-close limit.
        /// </summary>
        private float openFor;                // cuánto lleva desenrollado
        /// <summary>
        /// Drops back to zero on any frame where some sealed row is still not done.
        /// </summary>
        private float doneFor;                // y con todo hecho

        private float sheetHeight;             // alto pleno del papel
        /// <summary>
        /// Kept by Layout so that Close can start rolling up from a partly opened sheet.
        /// </summary>
        private float unrolled;                // 0 enrollado del todo, 1 del todo

        private CanvasGroup whole;             // se hace transparente en PAUSA
        private readonly List<Row> rows = new List<Row>();
        private RectTransform sheetClip;      // recortado para que crezca hacia abajo
        private RectTransform bottomRoll;     // baja con lo que lo arrastra
        private TextMeshProUGUI footerKey, footerHint, footerNote;
        /// <summary>
        /// Build's own RefreshKeys call replaces this value right away; after that, Update
        /// refreshes once more than a second has passed.
        /// </summary>
        private float keysAt = -10f;

        private float closeFrom = 1f;

        /// <summary>
        /// Turns false as soon as Close is called, even while the roll-up animation is still
        /// running.
        /// </summary>
        public bool IsOpen
        {
            get { return phase != Phase.Closing; }
        }

        /// <summary>
        /// Creates every component and child object, sizes the sheet from the page's line count,
        /// seals rows already in AllavoTutorial.done, and leaves the scroll fully rolled up with
        /// invisible rows.
        /// </summary>
        public void Build(string character, CharacterBody body, AllavoTutorialBook.Page page, TMP_FontAsset font)
        {
            this.character = character;
            this.body      = body;
            this.font      = font;

            // A 40% blend toward black of the character's color; it tints the watermark spiral,
            // the header rule and the Tip row marks.
            Color deep = Color.Lerp(AllavoLobby.ColorOf(character), Color.black, 0.4f);

            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode   = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 30;

            var scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode         = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(referenceWidth, referenceHeight);
            scaler.screenMatchMode     = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight  = 0.5f;

            // Neither interactive nor a raycast blocker, so the overlay never catches clicks; its
            // alpha is the pause fade that Update drives.
            whole = gameObject.AddComponent<CanvasGroup>();
            whole.interactable    = false;
            whole.blocksRaycasts  = false;

            int count = page.lines.Length;
            sheetHeight = headerHeight + count * rowHeight + footerHeight;

            var frame = new GameObject("Frame", typeof(RectTransform)).GetComponent<RectTransform>();
            frame.SetParent(transform, false);
            // Anchored to the right edge at mid-height with a top-right pivot, so the frame's
            // top-right corner sits 28 units in from the edge and 345 units above center.
            frame.anchorMin        = frame.anchorMax = new Vector2(1f, 0.5f);
            frame.pivot            = new Vector2(1f, 1f);
            frame.sizeDelta        = new Vector2(width, footerHeight + sheetHeight);
            frame.anchoredPosition = new Vector2(-28f, 345f);

            // La hoja se recorta: crece hacia abajo a medida que se desenrolla.
            sheetClip = new GameObject("Clip", typeof(RectTransform), typeof(RectMask2D)).GetComponent<RectTransform>();
            sheetClip.SetParent(frame, false);
            AllavoLobby.Place(sheetClip, 10f, 24f, sheetWidth, 0f);

            var sheet = AllavoLobby.Box("Sheet", sheetClip, paper);
            AllavoLobby.Place(sheet, 0f, 0f, sheetWidth, sheetHeight);

            AllavoLobby.Place(AllavoLobby.Picture("ShadeLeft", sheet, AllavoLobby.Fade(), shade).rectTransform, 0f, 0f, 90f, sheetHeight);
            var shadeRight = AllavoLobby.Picture("ShadeRight", sheet, AllavoLobby.Fade(), shade);
            // A negative UV width mirrors the fade texture, so the right shade fades the opposite
            // way. Its x of 430 equals sheetWidth minus its 90-unit width.
            shadeRight.uvRect = new Rect(1f, 0f, -1f, 1f);
            AllavoLobby.Place(shadeRight.rectTransform, 430f, 0f, 90f, sheetHeight);

            AllavoLobby.Place(AllavoLobby.Picture("Spiral", sheet, AllavoLobby.Spiral(),
                new Color(deep.r, deep.g, deep.b, 0.16f)).rectTransform, 410f, 4f, rowHeight, rowHeight);

            var small = Label("Word", sheet, AllavoBook.Pick("PERGAMINO SHINOBI", "SHINOBI SCROLL"), 13f, dimInk, TextAlignmentOptions.Left);
            small.fontStyle = FontStyles.Bold;
            small.characterSpacing = 8f;
            AllavoLobby.Place(small.rectTransform, 26f, 16f, 400f, 18f);

            // Auto-sizing between 22 and 34 with wrapping off makes long names shrink instead of
            // breaking onto a second line.
            var name = Label("Name", sheet, AllavoLobby.NameOf(character), 34f, ink, TextAlignmentOptions.Left);
            name.fontStyle = FontStyles.Bold;
            name.enableAutoSizing = true;
            name.fontSizeMin = 22f;
            name.fontSizeMax = 34f;
            name.enableWordWrapping = false;
            AllavoLobby.Place(name.rectTransform, 26f, 34f, 380f, 44f);

            AllavoLobby.Place(AllavoLobby.Box("Line", sheet, new Color(deep.r, deep.g, deep.b, 0.85f)), 26f, 82f, sheetWidth - 52f, 3f);

            // Row i is placed at headerHeight + i × rowHeight, so the rows stack from top to
            // bottom in page order.
            for (int i = 0; i < count; i++)
                rows.Add(BuildRow(sheet, page.lines[i], i, count, deep));

            // Starts 6 units below the last row. With three rows that is 350, and the note at 384
            // + 18 ends at 402, inside the 404-unit sheet.
            float footerTop = headerHeight + count * rowHeight + 6f;

            var key = AllavoLobby.Rounded("FooterKey", sheet, cap, 8f);
            AllavoLobby.Place(key, 26f, footerTop, 58f, rollHeight);
            footerKey = Label("FooterKeyText", key, "", 26f, capText, TextAlignmentOptions.Center);
            footerKey.fontStyle = FontStyles.Bold;
            footerKey.enableAutoSizing = true;
            footerKey.fontSizeMin = 12f;
            footerKey.fontSizeMax = 28f;
            footerKey.enableWordWrapping = false;
            AllavoLobby.Stretch(footerKey.rectTransform, 2f);

            footerHint = Label("FooterHint", sheet, "", 15f, ink, TextAlignmentOptions.Left);
            footerHint.enableAutoSizing = true;
            footerHint.fontSizeMin = 11f;
            footerHint.fontSizeMax = 15f;
            footerHint.enableWordWrapping = false;
            AllavoLobby.Place(footerHint.rectTransform, 94f, footerTop, 400f, rollHeight);

            footerNote = Label("FooterNote", sheet, "", 12f, dimInk, TextAlignmentOptions.Left);
            footerNote.enableAutoSizing = true;
            footerNote.fontSizeMin = 9f;
            footerNote.fontSizeMax = 12f;
            footerNote.enableWordWrapping = false;
            AllavoLobby.Place(footerNote.rectTransform, 26f, footerTop + 34f, sheetWidth - 52f, 18f);

            // Los rollos, encima de TODO.
            var roll = Roll("RollTop", frame, 0f);
            bottomRoll = Roll("RollBottom", frame, 0f);
            roll.SetAsLastSibling();
            bottomRoll.SetAsLastSibling();

            // Lo ya practicado sale sellado desde el principio.
            foreach (var row in rows)
                if (AllavoTutorial.done.Contains(row.line.kind) && row.seal)
                {
                    row.seal.gameObject.SetActive(true);
                    row.sealGroup.alpha = 1f;
                    row.stampAge        = 99f;     // ya sin el amagazo de entrada
                }

            // At age 0, SetRowAlpha gives every row alpha 0, and Layout(0) collapses the clip, so
            // the first visible frame is a closed scroll.
            RefreshKeys();
            Layout(0f);
            SetRowAlpha();
            Sound("Play_UI_menuClick");
        }

        private Row BuildRow(RectTransform sheet, AllavoTutorialBook.Line line, int index, int count, Color deep)
        {
            var row = new Row { line = line };

            var block = new GameObject("Row " + line.kind, typeof(RectTransform), typeof(CanvasGroup)).GetComponent<RectTransform>();
            block.SetParent(sheet, false);
            AllavoLobby.Place(block, 0f, headerHeight + index * rowHeight, sheetWidth, rowHeight);
            row.group = block.GetComponent<CanvasGroup>();

            // Tip rows get a spiral mark and no key cap or seal. That leaves row.key and row.seal
            // null, so RefreshKeys skips them and Update counts them as done.
            if (line.kind == TutorialRow.Tip)
            {
                var spiral = AllavoLobby.Picture("Mark", block, AllavoLobby.Spiral(), deep);
                AllavoLobby.Place(spiral.rectTransform, 40f, 25f, 34f, 34f);
            }
            else
            {
                var key = AllavoLobby.Rounded("Key", block, cap, 9f);
                AllavoLobby.Place(key, 22f, 23f, 72f, 38f);

                row.key = Label("KeyText", key, "", 18f, capText, TextAlignmentOptions.Center);
                row.key.fontStyle = FontStyles.Bold;
                row.key.enableAutoSizing = true;
                row.key.fontSizeMin = 11f;
                row.key.fontSizeMax = 20f;
                row.key.enableWordWrapping = false;
                AllavoLobby.Stretch(row.key.rectTransform, 3f);
            }

            // Rich text puts the technique name in bold at 118% size on the first line and the
            // description below it, both auto-sized between 11 and 15.
            var text = Label("Text", block, "<b><size=118%>" + line.name.Now + "</size></b>\n" + line.text.Now, 15f, ink, TextAlignmentOptions.TopLeft);
            text.enableAutoSizing = true;
            text.fontSizeMin = 11f;
            text.fontSizeMax = 15f;
            text.lineSpacing = 0f;
            AllavoLobby.Place(text.rectTransform, 108f, 6f, 334f, 74f);

            // The last row gets no divider, so no rule runs into the footer.
            if (index < count - 1)
                AllavoLobby.Place(AllavoLobby.Box("Divider", block, new Color(0.45f, 0.30f, 0.15f, 0.2f)), 22f, rowHeight - 1f, sheetWidth - 44f, 1f);

            if (line.kind != TutorialRow.Tip)
            {
                row.seal = new GameObject("Seal", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<RectTransform>();
                row.seal.SetParent(block, false);
                AllavoLobby.Place(row.seal, 450f, 18f, 48f, 48f);
                // The +24, −24 shift is half of the 48-unit seal on each axis, matching the
                // pivot's move to the center.
                row.seal.pivot = new Vector2(0.5f, 0.5f);   // centrado: la escala crece desde su centro
                row.seal.anchoredPosition += new Vector2(24f, -24f);
                row.sealGroup = row.seal.GetComponent<CanvasGroup>();

                AllavoLobby.Stretch(AllavoLobby.Picture("Disc", row.seal, Seal(), Color.white).rectTransform, 0f);

                AllavoLobby.Stretch(AllavoLobby.Picture("Swirl", row.seal, AllavoLobby.Spiral(),
                    new Color(1f, 0.88f, 0.82f, 0.85f)).rectTransform, 11f);
                // Hidden until stamped. The tilt is picked once per row, between −14 and 14
                // degrees, and applied when the stamp animates.
                row.seal.gameObject.SetActive(false);
                row.angle = UnityEngine.Random.Range(-14f, 14f);
            }

            return row;
        }

        // El rollo de madera: un bloque más ancho que el papel, con un brillo y palitos
        // en las puntas.
        private RectTransform Roll(string name, RectTransform frame, float y)
        {
            // At 540 units the roll is 20 wider than the 520-unit sheet, which sits at x 10 and
            // leaves 10 units of overhang on each side. The knobs at −6 and 526 each stick 6 units
            // past the roll's ends.
            var roll = AllavoLobby.Rounded(name, frame, wood, 15f);
            AllavoLobby.Place(roll, 0f, y, width, rollHeight);

            var shine = AllavoLobby.Rounded("Shine", roll, new Color(woodLight.r, woodLight.g, woodLight.b, 0.8f), 3f);
            AllavoLobby.Place(shine, 18f, 6f, width - 36f, 5f);

            var knobL = AllavoLobby.Rounded("KnobL", roll, woodLight, 6f);
            var knobR = AllavoLobby.Rounded("KnobR", roll, woodLight, 6f);
            AllavoLobby.Place(knobL, -6f, -4f, 20f, 38f);
            AllavoLobby.Place(knobR, width + 6f - 20f, -4f, 20f, 38f);
            return roll;
        }

        // El anillo rojo del sello, creado UNA vez y compartido por todas las filas.
        private static Texture2D seal;

        /// <summary>
        /// Built on first use and kept in a static field, so every row and every later scroll
        /// shares one texture. Unity's bool check rebuilds it if the texture has been destroyed.
        /// </summary>
        private static Texture2D Seal()
        {
            if (seal)
                return seal;

            seal = new Texture2D(64, 64, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "AllavoSeal"
            };

            var pixels = new Color32[64 * 64];
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    // Maps each pixel center into the range −1 to 1 around the middle, so a radius
                    // of 1 touches the texture's edge.
                    float dx = (x + 0.5f - 32f) / 32f, dy = (y + 0.5f - 32f) / 32f;
                    float radius = Mathf.Sqrt(dx * dx + dy * dy);

                    // Fully opaque up to radius 0.93, then fading linearly to clear at 0.98; for
                    // example, radius 0.955 gives alpha (0.98 − 0.955) / 0.05 = 0.5.
                    float alpha = Mathf.Clamp01((0.98f - radius) / 0.05f);
                    Color color = new Color(0.74f, 0.09f, 0.07f);
                    // A lighter band for radii between 0.775 and 0.865 draws the ring inside the
                    // red disc.
                    if (Mathf.Abs(radius - 0.82f) < 0.045f)
                        color = new Color(0.92f, 0.42f, 0.32f);

                    // The row-major y × 64 + x order matches the layout that SetPixels32 expects.
                    // Apply then uploads the pixels to the GPU.
                    pixels[y * 64 + x] = new Color32((byte)(color.r * 255), (byte)(color.g * 255), (byte)(color.b * 255), (byte)(alpha * 255));
                }

            seal.SetPixels32(pixels);
            seal.Apply();
            return seal;
        }

        private TextMeshProUGUI Label(string name, Transform parent, string text, float size, Color color, TextAlignmentOptions alignment)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var label = go.AddComponent<TextMeshProUGUI>();
            // Without a font, the label keeps TextMesh Pro's default font.
            if (font) label.font = font;
            label.text      = text;
            label.fontSize  = size;
            label.color     = color;
            label.alignment = alignment;
            label.enableWordWrapping = true;
            label.raycastTarget = false;
            return label;
        }

        // -----------------------------------------------------------------
        public void Close()
        {
            // Safe to call again, since a second call returns early. Resetting age restarts the
            // timing for the closing animation.
            if (phase == Phase.Closing)
                return;
            phase     = Phase.Closing;
            age       = 0f;
            // Closing rolls up from the current amount, so a close at unrolled 0.5 shrinks from
            // half height to zero with no jump.
            closeFrom = unrolled;       // el desplegado que lleve: se cierra DESDE AHÍ
        }

        // El sello de la técnica recién aprendida aparece y hace su amago.
        public void Stamped(TutorialRow kind)
        {
            // Ignores kinds with no row, rows without a seal, and rows already stamped, since any
            // stampAge at or above 0 counts, including the 99 preset in Build.
            Row row = rows.Find(r => r.line.kind == kind);
            if (row == null || !row.seal || row.stampAge >= 0f)
                return;

            row.stampAge = 0f;
            row.seal.gameObject.SetActive(true);
            // Starts invisible; Stamps fades it in over the next frames.
            row.sealGroup.alpha = 0f;
            Sound("Play_UI_menuClick");
        }

        // -----------------------------------------------------------------

        // Un sello recién puesto baja de 2.4 veces a 1 en 0.2 s, cuadrado.
        private void Stamps(float dt)
        {
            foreach (Row row in rows)
            {
                if (row.stampAge < 0f || row.stampAge > 1f || !row.seal)
                    continue;

                row.stampAge += dt / 0.2f;
                float c = Mathf.Clamp01(row.stampAge);
                float scale = Mathf.Lerp(2.4f, 1f, c * c);
                row.seal.localScale    = Vector3.one * scale;
                row.seal.localRotation = Quaternion.Euler(0f, 0f, row.angle);
                row.sealGroup.alpha    = Mathf.Clamp01(c * 1.6f);
            }
        }

        // -----------------------------------------------------------------
        internal static void Sound(string name)
        {
            try
            {
                if (RoR2Application.instance)
                    Util.PlaySound(name, RoR2Application.instance.gameObject);
            }
            catch { }
        }

        // -----------------------------------------------------------------
        private void Update()
        {
            // Unscaled time keeps the animations running when the game's time scale is 0.
            float dt = Time.unscaledDeltaTime;
            age += dt;

            // EN PAUSA el pergamino se esconde.
            whole.alpha = Mathf.MoveTowards(whole.alpha, PauseManager.PauseScreenIsOpen() ? 0f : 1f, dt * 6f);

            switch (phase)
            {
                case Phase.Opening:
                {
                    Layout(Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / openTime)));
                    SetRowAlpha();

                    // Row i finishes fading at 0.33 + i × 0.12 + 0.25 s, which is always before
                    // this limit, so every row is fully inked when Open begins.
                    if (age > openTime + rows.Count * rowDelay + rowFade)
                        phase = Phase.Open;
                    break;
                }
                case Phase.Open:
                {
                    openFor += dt;
                    bool allDone = true;
                    foreach (Row row in rows)
                        allDone &= row.seal == null || AllavoTutorial.done.Contains(row.line.kind);
                    doneFor = allDone ? doneFor + dt : 0f;

                    if (openFor > AllavoTutorial.AutoCloseAfter || doneFor > AllavoTutorial.CloseAfterDone)
                        Close();
                    break;
                }
                case Phase.Closing:
                {
                    // The row alpha only falls, through the Min, so at t = 0.5 each row shows at
                    // most 0.5 while the sheet shrinks toward zero.
                    float t = Mathf.Clamp01(age / closeTime);
                    Layout(closeFrom * (1f - Mathf.SmoothStep(0f, 1f, t)));
                    foreach (Row row in rows)
                        row.group.alpha = Mathf.Min(row.group.alpha, 1f - t);
                    if (t >= 1f)
                    {
                        // Returning skips Stamps and RefreshKeys on the object being destroyed.
                        Destroy(gameObject);
                        return;           // el objeto se va ya: ni los sellos ni las letras se actualizan.
                    }
                    break;
                }
            }

            // Runs in every phase, so a seal stamped during opening or closing still animates.
            Stamps(dt);

            // Las teclas se refrescan una vez por segundo.
            if (Time.unscaledTime - keysAt > 1f)
                RefreshKeys();
        }

        // 0 enrollado del todo, 1 del todo.
        private void Layout(float open)
        {
            // With a 404-unit sheet at open 0.5, the clip is 202 tall and the bottom roll sits at
            // −(24 + 202 − 4) = −222; at 0 it sits at −20, overlapping the top roll.
            unrolled = open;
            float height = Mathf.Max(0f, sheetHeight * open);
            sheetClip.sizeDelta = new Vector2(sheetWidth, height);
            bottomRoll.anchoredPosition = new Vector2(0f, -(24f + height - 4f));
        }

        // Los renglones se van entintando uno tras otro.
        private void SetRowAlpha()
        {
            // Row i starts inking at 0.33 + i × 0.12 s and takes 0.25 s; row 2 starts at 0.57 and
            // is full at 0.82. Only Build and Opening call this, so the alphas stay fixed once the
            // scroll is open.
            for (int i = 0; i < rows.Count; i++)
                rows[i].group.alpha = Mathf.Clamp01((age - 0.33f - i * rowDelay) / rowFade);
        }

        // -----------------------------------------------------------------
        private void RefreshKeys()
        {
            keysAt = Time.unscaledTime;

            LocalUser user = LocalUserManager.GetFirstLocalUser();
            // With no local user, eventSystem stays null and Glyph falls back to "?".
            MPEventSystem eventSystem = user != null ? user.eventSystem : null;

            foreach (Row row in rows)
            {
                if (!row.key)
                    continue;

                string glyph = "?";
                // Only Form and Wall get a key glyph. Other sealed kinds keep "?", and Wall asks
                // Glyph for Rewired action 4.
                switch (row.line.kind)
                {
                    case TutorialRow.Form:
                        glyph = AllavoPad.Label("X", true);
                        break;
                    case TutorialRow.Wall:
                        glyph = Glyph(eventSystem, 4);
                        break;
                }

                // Text is assigned only when it changes, since each assignment makes TextMesh Pro
                // rebuild the label.
                if (row.key.text != glyph)
                    row.key.text = glyph;
            }

            string keyText = AllavoPad.LabelUp(AllavoTutorial.KeyText());
            if (footerKey && footerKey.text != keyText)
                footerKey.text = keyText;

            // The footer texts are picked again on each refresh, so the shown language follows
            // whatever Pick returns at that moment.
            string hint = AllavoBook.Pick("esconde el pergamino y lo vuelve a sacar", "hides the scroll and brings it back");
            if (footerHint && footerHint.text != hint)
                footerHint.text = hint;

            string note = AllavoBook.Pick("Para verlo al empezar otra vez: botón ALLAVO al elegir personaje",
                "To see it at the start again: the ALLAVO button on the character select");
            if (footerNote && footerNote.text != note)
                footerNote.text = note;
        }

        // El glifo de la acción; `?` si no lo hay.
        private static string Glyph(MPEventSystem eventSystem, int action)
        {
            try
            {
                InputAction inputAction = ReInput.mapping.GetAction(action);
                string glyph = eventSystem && inputAction != null ? Glyphs.GetGlyphString(eventSystem, inputAction.name, AxisRange.Full) : null;
                return string.IsNullOrEmpty(glyph) || glyph.StartsWith("[") ? "?" : glyph;
            }
            catch
            {
                return "?";
            }
        }

        /// <summary>
        /// Per-row references: key and seal are null on Tip rows. stampAge is −1 until stamped,
        /// runs 0 to 1 while animating, and stays above 1 once settled.
        /// </summary>
        private class Row
        {
            public AllavoTutorialBook.Line line;
            public CanvasGroup group;
            public TextMeshProUGUI key;
            public RectTransform seal;
            public CanvasGroup sealGroup;
            public float angle;
            public float stampAge = -1f;
        }

        /// <summary>
        /// Phases only advance forward, and Closing always ends in the object's destruction.
        /// </summary>
        private enum Phase
        {
            Opening,
            Open,
            Closing
        }
    }
}
