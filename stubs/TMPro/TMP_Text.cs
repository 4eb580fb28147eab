// Stand-in for TextMesh Pro (TMP_Text, TextMeshProUGUI, fonts, settings): holds text and style, lays out plain metrics.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight,
        BaselineLeft, Baseline, BaselineRight, MidlineLeft, Midline, MidlineRight,
    }
    [System.Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public class TMP_FontAsset : ScriptableObject { }

    // The project-wide TMP settings; the default font is whatever the host or game side sets.
    public class TMP_Settings : ScriptableObject
    {
        /// <summary>
        /// This setter is the only way the default font gets a value here. In TextMesh Pro the
        /// property has only a getter, which reads the font from the project's settings asset.
        /// </summary>
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;
        public VertexGradient(Color color) { topLeft = topRight = bottomLeft = bottomRight = color; }
        public VertexGradient(Color color0, Color color1, Color color2, Color color3) { topLeft = color0; topRight = color1; bottomLeft = color2; bottomRight = color3; }
    }

    public struct TMP_CharacterInfo
    {
        public Vector3 bottomLeft, topLeft, topRight, bottomRight;
    }

    public class TMP_TextInfo
    {
        public int characterCount, lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    // Text metrics without a font: each character is 0.55 em wide, a line is 1.2 em tall; rich-text tags take no room,
    // a <sprite> tag is one 1 em character.
    public abstract class TMP_Text : MaskableGraphic
    {
        const float advance = 0.55f, lineHeight = 1.2f;
        static readonly Regex tags = new Regex(@"<sprite[^>]*>|<[^>]*>");

        [SerializeField] protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public TMP_FontAsset font;
        public float fontSize = 36f, fontSizeMin = 18f, fontSizeMax = 72f;
        public bool enableAutoSizing, enableWordWrapping = true, enableVertexGradient;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public FontStyles fontStyle;
        public TextOverflowModes overflowMode;
        public float characterSpacing, lineSpacing, outlineWidth;
        public Color32 outlineColor = new Color32(0, 0, 0, 255);
        public VertexGradient colorGradient = new VertexGradient(Color.white);
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;

        // The characters that take room: tags removed, each sprite tag one character ('\uE000').
        static string Visible(string s) => tags.Replace(s ?? "", m => m.Value.StartsWith("<sprite") ? "\uE000" : "");
        float CharWidth(char c, float size) => c == '\uE000' ? size : size * advance + size * characterSpacing / 100f;
        float LineStep(float size) => size * lineHeight * (1f + lineSpacing / 100f);

        // Breaks text into lines no wider than width (width <= 0: no wrapping).
        List<string> Lines(string visible, float size, float width)
        {
            var lines = new List<string>();
            foreach (var para in visible.Split('\n'))
            {
                if (!enableWordWrapping || width <= 0) { lines.Add(para); continue; }
                string line = "";
                foreach (var word in para.Split(' '))
                {
                    string tryLine = line.Length == 0 ? word : line + " " + word;
                    // A single word wider than the line stays whole on its own line and overflows
                    // here. TextMesh Pro instead breaks such a word between characters.
                    if (line.Length > 0 && Width(tryLine, size) > width) { lines.Add(line); line = word; }
                    else line = tryLine;
                }
                lines.Add(line);
            }
            return lines;
        }
        float Width(string line, float size) { float w = 0; foreach (var c in line) w += CharWidth(c, size); return w; }

        Vector2 Measure(string s, float size, float width)
        {
            var lines = Lines(Visible(s), size, width);
            float w = 0;
            foreach (var l in lines) w = Mathf.Max(w, Width(l, size));
            return new Vector2(w, lines.Count * LineStep(size));
        }

        public Vector2 GetPreferredValues() => GetPreferredValues(m_text);
        public Vector2 GetPreferredValues(string text) => Measure(text, fontSize, 0);
        /// <summary>
        /// The height argument is ignored here, so only the width limits the result.
        /// </summary>
        public Vector2 GetPreferredValues(float width, float height) => Measure(m_text, fontSize, width);
        public Vector2 GetPreferredValues(string text, float width, float height) => Measure(text, fontSize, width);

        // The font size in use: with auto sizing, the largest in [min, max] whose text fits the rect.
        float SizeInUse(Rect r)
        {
            if (!enableAutoSizing) return fontSize;
            // The size steps down from the maximum by 0.5 until the text fits. For example, with a
            // maximum of 72 and a minimum of 18, the sizes tried are 72, 71.5, 71 and so on, and
            // the minimum is used when none of them fits.
            for (float s = fontSizeMax; s > fontSizeMin; s -= 0.5f)
            {
                var m = Measure(m_text, s, r.width);
                if (m.x <= r.width && m.y <= r.height) return s;
            }
            return fontSizeMin;
        }

        // Lays the characters out in the rect (local space) and fills textInfo.
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            // Both arguments are ignored, and inactive objects are laid out as well. The overflow
            // mode and font style have no effect on the layout here.
            var r = rectTransform ? rectTransform.rect : new Rect(0, 0, 0, 0);
            float size = SizeInUse(r);
            var lines = Lines(Visible(m_text), size, r.width);
            string a = alignment.ToString();
            float totalH = lines.Count * LineStep(size);
            float top = a.StartsWith("Top") ? r.yMax : a.StartsWith("Bottom") || a.StartsWith("Baseline") ? r.yMin + totalH : r.center.y + totalH / 2;
            var chars = new List<TMP_CharacterInfo>();
            for (int i = 0; i < lines.Count; i++)
            {
                float w = Width(lines[i], size);
                float x = a.EndsWith("Left") ? r.xMin : a.EndsWith("Right") ? r.xMax - w : r.center.x - w / 2;
                float y1 = top - i * LineStep(size), y0 = y1 - size;
                foreach (var c in lines[i])
                {
                    float cw = CharWidth(c, size);
                    chars.Add(new TMP_CharacterInfo
                    {
                        bottomLeft = new Vector3(x, y0), topLeft = new Vector3(x, y1),
                        topRight = new Vector3(x + cw, y1), bottomRight = new Vector3(x + cw, y0),
                    });
                    x += cw;
                }
            }
            textInfo.characterInfo = chars.ToArray();
            textInfo.characterCount = chars.Count;
            textInfo.lineCount = lines.Count;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
