using RoR2;
using RoR2.Skills;
using RoR2.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DravaRio
{
    // Lets a character's skill list on the character select screen grow past the game's own strips. The
    // added rows need a scroll view around the strip container (ScrollableLobbyUI). Every strip that was
    // refitted is put back as the game left it before the game rebuilds the list.
    public static class AllavoSkillList
    {
        // One row per skill, in the order they are shown.
        public struct Row
        {
            public Sprite icon;
            public string title;
            public string description;
            public Color color;
        }

        // A row whose title carries the key it is bound to.
        public static Row Key(Sprite icon, string nameToken, string descriptionToken, Color color, string key)
        {
            return new Row { icon = icon, title = Language.GetString(nameToken) + " <color=#FFFFFF><size=80%>[" + key + "]</size></color>", description = Language.GetString(descriptionToken), color = color };
        }
        public static Row Skill(SkillDef skill, Color color)
        {
            return new Row { icon = skill.icon, title = Language.GetString(skill.skillNameToken), description = Language.GetString(skill.skillDescriptionToken), color = color };
        }

        private static readonly Dictionary<string, Func<IEnumerable<Row>>> sources = new Dictionary<string, Func<IEnumerable<Row>>>();
        private static bool logged;

        public static void Register(string bodyName, Func<IEnumerable<Row>> rows) { sources[bodyName] = rows; }

        internal static void Init()
        {
            On.RoR2.UI.CharacterSelectController.RebuildLocal += (orig, self, deselectButtons) =>
            {
                try { Restore(self); }
                catch (Exception e) { Log.Error("Allavo skill list: " + e); }
                orig(self, deselectButtons);
                try { Extend(self); }
                catch (Exception e) { Log.Error("Allavo skill list: " + e); }
            };
        }

        // Puts the game's own layout back on every strip this mod refitted.
        private static void Restore(CharacterSelectController controller)
        {
            UIElementAllocator<RectTransform> allocator = controller.skillStripAllocator;
            if (allocator == null) return;
            foreach (RectTransform strip in allocator.elements)
            {
                StripFit fit = strip ? strip.GetComponent<StripFit>() : null;
                if (fit) fit.Restore();
            }
            SkillListFitter fitter = controller.skillStripContainer ? controller.skillStripContainer.GetComponent<SkillListFitter>() : null;
            if (fitter) fitter.ours = false;
        }

        // Runs after the game has rebuilt the strips for the selected survivor.
        private static void Extend(CharacterSelectController controller)
        {
            UIElementAllocator<RectTransform> allocator = controller.skillStripAllocator;
            RectTransform container = controller.skillStripContainer;
            if (allocator == null || !container) return;
            SurvivorDef survivor = controller.currentSurvivorDef;
            string body = survivor && survivor.bodyPrefab ? survivor.bodyPrefab.name : null;
            if (body == null || !sources.TryGetValue(body, out Func<IEnumerable<Row>> rows)) return;

            bool scrolled = container.GetComponentInParent<ScrollRect>();
            if (!logged)
            {
                logged = true;
                Log.Info("Allavo skill list: container " + container.name + (scrolled ? " in a scroll view" : " NOT in a scroll view: no rows added (ScrollableLobbyUI missing?)"));
            }
            // Without a scroll view, extra strips would be cut off.
            int countDuringGameLayout = allocator.elements.Count;
            List<Row> list = scrolled ? new List<Row>(rows()) : new List<Row>();
            if (list.Count > 0)
            {
                // The added strips go above the filler strips the game keeps at the end.
                controller.skillStripFillerAllocator.AllocateElements(0);
                allocator.AllocateElements(countDuringGameLayout + list.Count);
                for (int i = 0; i < list.Count; i++) Fill(allocator.elements[countDuringGameLayout + i], list[i]);
                // Fillers only pad the list up to five strips.
                controller.skillStripFillerAllocator.AllocateElements(Mathf.Max(0, 5 - allocator.elements.Count));
                controller.skillStripFillerAllocator.MoveElementsToContainerEnd();
            }

            if (!scrolled) return;

            // Every strip is refitted so its name and wrapped description fit (see StripFit).
            float baseHeight = 0f;
            foreach (RectTransform strip in allocator.elements)
            {
                StripFit fit = strip.GetComponent<StripFit>() ?? strip.gameObject.AddComponent<StripFit>();
                fit.Remember();
                if (baseHeight <= 0f) baseHeight = fit.GameHeight();
            }
            SkillListFitter fitter = container.GetComponent<SkillListFitter>() ?? container.gameObject.AddComponent<SkillListFitter>();
            fitter.controller = controller;
            fitter.baseHeight = baseHeight > 0f ? baseHeight : StripFit.defaultHeight;
            fitter.ours = true;
            fitter.dirty = true;
            fitter.Fit();
        }

        private static void Fill(RectTransform strip, Row row)
        {
            strip.gameObject.SetActive(true);
            Image icon = strip.Find("Inner/Icon")?.GetComponent<Image>();
            TMP_Text name = StripFit.NameOf(strip);
            TMP_Text description = StripFit.DescriptionOf(strip);
            if (icon) icon.sprite = row.icon;
            if (name) { name.SetText(row.title); name.color = row.color; }
            if (description) description.SetText(row.description);
            // Added rows have no hover text.
            HGButton hover = strip.GetComponent<HGButton>();
            if (hover) hover.hoverToken = "";
        }
    }

    // Refits every strip of the container once it has been laid out, retrying each frame until it has a width.
    public class SkillListFitter : MonoBehaviour
    {
        internal CharacterSelectController controller;
        internal float baseHeight = StripFit.defaultHeight;
        internal bool ours;
        internal bool dirty;

        private void OnEnable() { dirty = true; }

        private void LateUpdate()
        {
            if (dirty) Fit();
        }

        internal void Fit()
        {
            if (!ours || !controller || controller.skillStripAllocator == null) { dirty = false; return; }
            RectTransform container = (RectTransform)transform;
            if (!isActiveAndEnabled || container.rect.width <= 1f) return;   // not laid out yet: try next frame
            dirty = false;
            LayoutRebuilder.ForceRebuildLayoutImmediate(container);
            foreach (RectTransform strip in controller.skillStripAllocator.elements)
            {
                StripFit fit = strip ? strip.GetComponent<StripFit>() : null;
                if (fit && strip.gameObject.activeSelf) fit.Fit(baseHeight);
            }
            // The strips have grown: settle the container again.
            LayoutRebuilder.ForceRebuildLayoutImmediate(container);
        }
    }

    // One strip of the skill list: the name goes in a band at the top, the description fills the rest,
    // wrapped, and the strip grows to hold it. Restore puts back what Remember took.
    public class StripFit : MonoBehaviour
    {
        internal const float defaultHeight = 96f;
        private const float nameHeight = 30f;
        private const float nameTop = 3f;
        private const float gap = 2f;
        private const float bottom = 8f;
        private const float textSize = 16f;

        internal static TMP_Text NameOf(Transform strip) { return strip.Find("Inner/SkillDescriptionPanel/SkillName")?.GetComponent<TMP_Text>(); }
        internal static TMP_Text DescriptionOf(Transform strip) { return strip.Find("Inner/SkillDescriptionPanel/SkillDescription")?.GetComponent<TMP_Text>(); }

        private struct Look
        {
            public Vector2 anchorMin, anchorMax, offsetMin, offsetMax;
            public bool autoSize;
            public float fontSize;
            public TextAlignmentOptions alignment;

            public static Look Of(TMP_Text text)
            {
                RectTransform rect = text.rectTransform;
                return new Look { anchorMin = rect.anchorMin, anchorMax = rect.anchorMax, offsetMin = rect.offsetMin, offsetMax = rect.offsetMax, autoSize = text.enableAutoSizing, fontSize = text.fontSize, alignment = text.alignment };
            }
            public void Put(TMP_Text text)
            {
                RectTransform rect = text.rectTransform;
                rect.anchorMin = anchorMin; rect.anchorMax = anchorMax; rect.offsetMin = offsetMin; rect.offsetMax = offsetMax;
                text.enableAutoSizing = autoSize; text.fontSize = fontSize; text.alignment = alignment;
            }
        }

        private bool remembered;   // Remember() ran on this strip
        private bool changed;      // Fit rewrote what the game set: the next Restore puts it back
        private Look name, description;
        private bool hadLayout;    // the game's strip had its own LayoutElement
        private float minHeight, preferredHeight;

        // What the game set on the strip, before Fit.
        internal void Remember()
        {
            TMP_Text name = NameOf(transform), description = DescriptionOf(transform);
            if (!name || !description) return;   // not a strip of the expected layout: left as it is
            this.name = Look.Of(name);
            this.description = Look.Of(description);
            LayoutElement layout = GetComponent<LayoutElement>();
            hadLayout = layout;
            minHeight = layout ? layout.minHeight : -1f;
            preferredHeight = layout ? layout.preferredHeight : -1f;
            remembered = true;
            changed = false;
        }

        // The height the game gave the strip, or 0 where it set none.
        internal float GameHeight()
        {
            return preferredHeight > 0f ? preferredHeight : 0f;
        }

        // Puts the game's own layout back.
        internal void Restore()
        {
            if (!remembered || !changed) return;
            changed = false;
            TMP_Text name = NameOf(transform), description = DescriptionOf(transform);
            if (name) this.name.Put(name);
            if (description) this.description.Put(description);
            LayoutElement layout = GetComponent<LayoutElement>();
            if (layout)
            {
                layout.minHeight = minHeight;
                layout.preferredHeight = preferredHeight;
                if (!hadLayout) layout.enabled = false;
            }
        }

        internal void Fit(float baseHeight)
        {
            TMP_Text name = NameOf(transform), description = DescriptionOf(transform);
            if (!remembered || !name || !description) return;
            changed = true;

            // Name: a band along the top, keeping the game's horizontal placement
            RectTransform nameRect = name.rectTransform;
            nameRect.anchorMin = new Vector2(this.name.anchorMin.x, 1f);
            nameRect.anchorMax = new Vector2(this.name.anchorMax.x, 1f);
            nameRect.offsetMin = new Vector2(this.name.offsetMin.x, -(nameTop + nameHeight));
            nameRect.offsetMax = new Vector2(this.name.offsetMax.x, -nameTop);
            name.alignment = TextAlignmentOptions.BottomLeft;

            // Description: everything below the name, wrapped
            RectTransform descRect = description.rectTransform;
            descRect.anchorMin = new Vector2(this.description.anchorMin.x, 0f);
            descRect.anchorMax = new Vector2(this.description.anchorMax.x, 1f);
            descRect.offsetMin = new Vector2(this.description.offsetMin.x, bottom);
            descRect.offsetMax = new Vector2(this.description.offsetMax.x, -(nameTop + nameHeight + gap));
            description.enableAutoSizing = false;
            description.fontSize = textSize;
            description.alignment = TextAlignmentOptions.TopLeft;

            float textWidth = descRect.rect.width;
            if (textWidth <= 1f) return;   // not laid out yet: Fit runs again through the fitter
            float textHeight = description.GetPreferredValues(description.text, textWidth, 0).y;

            // Growth: the strip's frame around the text panel, plus the name band and the wrapped text
            RectTransform panel = (RectTransform)descRect.parent;
            float frame = ((RectTransform)transform).rect.height - panel.rect.height;
            float height = Mathf.Max(baseHeight, frame + nameTop + nameHeight + gap + textHeight + bottom);
            LayoutElement layout = GetComponent<LayoutElement>() ?? gameObject.AddComponent<LayoutElement>();
            layout.enabled = true;
            layout.minHeight = height;
            layout.preferredHeight = height;
        }
    }
}
