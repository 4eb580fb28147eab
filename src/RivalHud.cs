/*
 * Adds registered rows of skills or key bindings under a survivor's skill strips on the
 * character-select screen and fits their text. Init hooks RebuildLocal so each rebuild first
 * undoes the last fitting, lets the game rebuild, then appends rows for the selected body's key.
 * Extend grows the strip allocator, fills the new strips, trims the filler strips, and gives each
 * strip a StripFit that snapshots its game layout. SkillListFitter fits every active strip,
 * retrying in LateUpdate until the container has a width, and StripFit.Restore puts the snapshot
 * back before the next rebuild.
 */
using BepInEx.Configuration;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
namespace DravaRio
{
    // A skills submenu's own row: its icon's name and its descriptions text,
    // both facing the line the submenu's other strips use.
    public static class AllavoSkillList
    {
        // The race each's own list is keyed by: its body's name.
        static readonly Dictionary<string, System.Func<IEnumerable<Row>>> sources
            = new Dictionary<string, System.Func<IEnumerable<Row>>>();

        // One of the races laid out like a prefab row: its skills in
        // the first run, some order of its own after.
        public static void Register(string bodyName, System.Func<IEnumerable<Row>> rows)
        {
            // Keyed through Allavo.IdOf, the same call Extend applies to the body prefab's name,
            // so both sides must agree. Registering the same key again replaces the earlier
            // function. The function runs on every rebuild, so rows built inside it are resolved
            // afresh each time.
            sources[Allavo.IdOf(bodyName)] = rows;
        }

        // A key binding as a row in the line the utility shows: its own
        // icon, the key's name after it, its description under.
        public static Row Key(Sprite icon, string nameToken, string descriptionToken, Color color, string key)
        {
            // Both tokens are resolved when the row is built, and the key text is appended after
            // the localized name.
            return new Row
            {
                icon = icon,
                title = Language.GetString(nameToken) + " <color=#FFFFFF><size=80%>[" + key + "]</size></color>",
                description = Language.GetString(descriptionToken),
                color = color,
            };
        }

        /// <summary>
        /// Takes the icon and both tokens from the SkillDef, which is used without a null check.
        /// </summary>
        public static Row Skill(SkillDef skill, Color color)
        {
            return new Row { icon = skill.icon,
                    title = Language.GetString(skill.skillNameToken),
                    description = Language.GetString(skill.skillDescriptionToken),
                    color = color };
        }

        /// <summary>
        /// Makes Extend log the container's placement only for the first list that reaches that
        /// point.
        /// </summary>
        static bool logged;

		// What a skill strip looks like in the game proper (SkillDefs as per
		// Ancient Scepter and the BSE loader invite some copies of: name strip
		// over a description filling the rest), its filler slots laid out to
		// the game's row 7 slots behind the shown ones.
        internal static void Init()
        {
            // RebuildLocal ONLY: CharacterSelectController.Awake calls
            // SetHiddenByMod, and On.RoR2.CharacterSelectController.Awake
            // finds it abstract from a body. RebuildLocal is the rebuild
            // both targets know.
            On.RoR2.UI.CharacterSelectController.RebuildLocal += (orig, self, deselectButtons) =>
            {
                // Strip first: orig reallocates the container's rows from the
                // pool, and a row left spanning two pages would carry into
                // another race's list.
                try { Restore(self); } catch (System.Exception e) { Log.Error("Allavo skill list: " + e); }
                // Restore and Extend each have their own try, so a failure in either is logged and
                // never stops the game's own rebuild.
                orig(self, deselectButtons);
                try { Extend(self); } catch (System.Exception e) { Log.Error("Allavo skill list: " + e); }
            };
        }

        // The game's submenu back to how the pool handed it over.
        static void Restore(CharacterSelectController controller)
        {
            // Returns every strip that Fit changed to its snapshot and sets the fitter's ours to
            // false, so a LateUpdate pass still pending for the old list does nothing once the
            // game reuses the strips.
            var alloc = controller.skillStripAllocator;
            if (alloc == null) return;
            foreach (var strip in alloc.elements)
            {
                var fit = strip ? strip.GetComponent<StripFit>() : null;
                if (fit != null) fit.Restore();
            }
            var container = controller.skillStripContainer
                    ? controller.skillStripContainer.GetComponent<SkillListFitter>() : null;
            if (container != null) container.ours = false;
        }

        static void Extend(CharacterSelectController controller)
        {
            var alloc = controller.skillStripAllocator;
            var container = controller.skillStripContainer;
            if (alloc == null || !container) return;

            var survivor = controller.currentSurvivorDef;
            // Impostor prefabs, or a missing survivor or prefab, give no key, so nothing is added.
            string race = survivor && survivor.bodyPrefab && !Allavo.IsImpostor(survivor.bodyPrefab)
                    ? Allavo.IdOf(survivor.bodyPrefab.name) : null;
            System.Func<IEnumerable<Row>> source;
            if (race == null || !sources.TryGetValue(race, out source)) return;

			// The hidden panel collapses the submenu without dimming it: the
			// hover's text then hides too, until a mod forces it (Skill_Preview,
			// for one, reads the type of the button under the cursor).
            // The submenu is a popup over whatever screen is up: its rows belong
            // under a live scroll view (the game's own one closes the popup when
            // left), which the lobby's integration puts them under.
            bool onScreen = container.GetComponentInParent<UnityEngine.UI.ScrollRect>() != null;
            if (!logged)
            {
                logged = true;
                Log.Info("Allavo skill list: container " + container.name
                        + (onScreen ? " in a scroll view" : " NOT in a scroll view: no rows added (ScrollableLobbyUI missing?)"));
            }
			// Filler BEFORE the rows, held to the slots behind them: a row's size is the
			// container's minimum split by its own weight, so left alone they outgrow
			// the submenu and spill past the window's edge.
            var rows = onScreen ? new List<Row>(source()) : new List<Row>();
            // With 4 game strips and 3 rows, the allocator grows to 7 and filler becomes max(0,
            // 5-7) = 0. With 2 strips and 1 row, 2 fillers follow the 3 strips. Filler is emptied
            // first and moved to the container's end afterwards, so it sits after the added rows.
            if (rows.Count > 0)
            {
                controller.skillStripFillerAllocator.AllocateElements(0);
                int built = alloc.elements.Count;
                alloc.AllocateElements(built + rows.Count);
                for (int i = 0; i < rows.Count; i++)
                    Fill(alloc.elements[built + i], rows[i]);
                controller.skillStripFillerAllocator.AllocateElements(
                        Mathf.Max(0, 5 - alloc.elements.Count));
                controller.skillStripFillerAllocator.MoveElementsToContainerEnd();
            }

            if (!onScreen) return;
            // The rows' own size, as the game sets it: one of the strips'
            // minimum heights, read back from them.
            float baseHeight = 0f;
            // Every strip, game or added, gets a StripFit and a fresh snapshot here, before any
            // fitting, so the snapshot holds the layout the game just built. baseHeight comes from
            // the first strip with a positive preferred height, else 96.
            foreach (var strip in alloc.elements)
            {
                var fit = strip.GetComponent<StripFit>() ?? strip.gameObject.AddComponent<StripFit>();
                fit.Remember();
                if (baseHeight <= 0f) baseHeight = fit.GameHeight();
            }
            // Fit runs now. If the container has no width yet, dirty stays set and LateUpdate runs
            // it again.
            var fitter = container.GetComponent<SkillListFitter>()
                    ?? container.gameObject.AddComponent<SkillListFitter>();
            fitter.controller = controller;
            fitter.baseHeight = baseHeight > 0f ? baseHeight : 96f;
            fitter.ours = true;
            fitter.dirty = true;
            fitter.Fit();
        }

        /// <summary>
        /// Activates the strip and writes the icon, colored title and description through the same
        /// child paths StripFit uses; a missing child is skipped.
        /// </summary>
        static void Fill(RectTransform strip, Row row)
        {
            strip.gameObject.SetActive(true);
            var icon = strip.Find("Inner/Icon")?.GetComponent<Image>();
            var name = StripFit.NameOf(strip);
            var description = StripFit.DescriptionOf(strip);
            if (icon) icon.sprite = row.icon;
            if (name)
            {
                name.SetText(row.title, true);
                name.color = row.color;
            }
            if (description) description.SetText(row.description, true);
            // The hover panel takes the strip's width, not the link's own: empty, so
            // the link's shows - colored to the skill's own element, as in the picker.
            var button = strip.GetComponent<HGButton>();
            if (button) button.hoverToken = "";
        }

        /// <summary>
        /// Plain data, built by Key, by Skill or directly by a registered source; its text is
        /// already localized.
        /// </summary>
        public struct Row
        {
            public Sprite icon;
            public string title;       //the skill's name, colored
            public string description;
            public Color color;
        }
    }

    // The picker's pager, retold in screen space so a menu's own transform
    // path cannot take it over, from its own sweep of the words it types.
    // SharedHud is the main menu's - it declines while that screen is up,
    // and the lobby's sweep sets none.
    public class SkillListFitter : MonoBehaviour
    {
        /// <summary>
        /// Set by Extend. ours turns fitting on, dirty asks LateUpdate for another pass, and
        /// baseHeight is the minimum row height passed to every StripFit.
        /// </summary>
        internal CharacterSelectController controller;
        internal float baseHeight = 96f;
        internal bool ours;
        internal bool dirty;

        /// <summary>
        /// Any re-enable queues another pass for the next LateUpdate.
        /// </summary>
        void OnEnable()
        {
            dirty = true;
        }

        void LateUpdate()
        {
            if (dirty) Fit();
        }

        internal void Fit()
        {
            // When not ours, dirty is cleared so LateUpdate stops asking. The first layout rebuild
            // gives the strips real widths for measuring text; the second applies the new
            // LayoutElement heights.
            if (!ours || !controller || controller.skillStripAllocator == null) { dirty = false; return; }
            var rect = (RectTransform)transform;
            if (!isActiveAndEnabled || rect.rect.width <= 1f) return; // not laid out yet; retry next frame
            dirty = false;
            LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
			// Each strip back to its own (it may have been filled before - the controller
			// reuses both rows and elements): recomputing from one that kept its filler's
			// min height would double it, pass after pass.
            foreach (var strip in controller.skillStripAllocator.elements)
            {
                var fit = strip ? strip.GetComponent<StripFit>() : null;
                // Only active strips are fitted.
                if (fit != null && strip.gameObject.activeSelf) fit.Fit(baseHeight);
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
        }
    }

    // A strip's words the length the submenu can hold: autosized, they come
    // out differently in every language type metres.
    // And under the strip's window the same way, the game's own wrapping and
    // sizing set back, its spacing widened and its rows' height added to by
    // the length the text came out: elsewhere it would stack over the row
    // under it. Paired with SkillListFitter, which sets the submenu's own
    // height off these numbers, and removes both on close.
    public class StripFit : MonoBehaviour
    {
        internal const float defaultHeight = 96f; //the game's own strip
        /// <summary>
        /// Layout in units from the strip's top: the name band runs from 3 to 33 down, and the
        /// description starts 2 below it, at 35, and ends 8 above the bottom, in 16-point text
        /// without autosizing.
        /// </summary>
        const float nameHeight = 30f;
        const float nameTop = 3f;
        const float gap = 2f;
        const float textSize = 16f;
        const float bottom = 8f;

        /// <summary>
        /// remembered means a snapshot exists; changed means Fit altered the strip since then, so
        /// Restore has work to do. Missing LayoutElement heights are kept as -1.
        /// </summary>
        bool remembered;
        bool changed;
        Look name, description;
        bool hadLayout;
        float minHeight, preferredHeight;

        /// <summary>
        /// Snapshot of a text's rect anchors, offsets, autosizing, font size and alignment; Put
        /// writes back exactly that set.
        /// </summary>
        struct Look
        {
            public Vector2 anchorMin, anchorMax, offsetMin, offsetMax;
            public bool autoSize;
            public float fontSize;
            public TMPro.TextAlignmentOptions alignment;
            public static Look Of(TMPro.TMP_Text text)
            {
                var rect = text.rectTransform;
                return new Look
                {
                    anchorMin = rect.anchorMin, anchorMax = rect.anchorMax,
                    offsetMin = rect.offsetMin, offsetMax = rect.offsetMax,
                    autoSize = text.enableAutoSizing, fontSize = text.fontSize,
                    alignment = text.alignment,
                };
            }
            public void Put(TMPro.TMP_Text text)
            {
                var rect = text.rectTransform;
                rect.anchorMin = anchorMin;
                rect.anchorMax = anchorMax;
                rect.offsetMin = offsetMin;
                rect.offsetMax = offsetMax;
                text.enableAutoSizing = autoSize;
                text.fontSize = fontSize;
                text.alignment = alignment;
            }
        }

        internal static TMPro.TMP_Text NameOf(Transform strip)
        {
            // Returns null when the strip lacks this child path, which every caller checks.
            return strip.Find("Inner/SkillDescriptionPanel/SkillName")?.GetComponent<TMPro.TMP_Text>();
        }

        internal static TMPro.TMP_Text DescriptionOf(Transform strip)
        {
            return strip.Find("Inner/SkillDescriptionPanel/SkillDescription")?.GetComponent<TMPro.TMP_Text>();
        }

        /// <summary>
        /// Snapshots both texts and the LayoutElement heights. Without both texts, any older
        /// snapshot is kept untouched. Called on each Extend, which also resets changed.
        /// </summary>
        internal void Remember()
        {
            var name = NameOf(transform);
            var description = DescriptionOf(transform);
            if (!name || !description) return;
            this.name = Look.Of(name);
            this.description = Look.Of(description);
            var layout = GetComponent<LayoutElement>();
            hadLayout = layout != null;
            minHeight = layout ? layout.minHeight : -1f;
            preferredHeight = layout ? layout.preferredHeight : -1f;
            remembered = true;
            changed = false;
        }

        // The game's own max row height, whatever a strip's filler has since
        // set on top of it: the minimum was the larger.
        internal float GameHeight() { return preferredHeight > 0f ? preferredHeight : 0f; }

        internal void Restore()
        {
            // Does nothing unless Fit changed the strip since the last snapshot.
            if (!remembered || !changed) return;
            changed = false;
            var name = NameOf(transform);
            var description = DescriptionOf(transform);
            if (name) this.name.Put(name);
            if (description) this.description.Put(description);
			// Back to what the game last set (RebuildSkillStrip reapplies its own rows'
			// heights on every build). Put away on a strip that never had one: the
			// filler's own one must not carry into the next list.
            var layout = GetComponent<LayoutElement>();
            // A LayoutElement that Fit added to a strip without one gets its remembered -1 heights
            // and is disabled.
            if (layout)
            {
                layout.minHeight = minHeight;
                layout.preferredHeight = preferredHeight;
                if (!hadLayout) layout.enabled = false;
            }
        }

        // Per fill and again from the pager, since its container re-lays-out on
        // every page: the geometry is set back to the strip's own since the
        // controller reuses both the rows and these rectangles.
        internal void Fit(float baseHeight)
        {
            var name = NameOf(transform);
            var description = DescriptionOf(transform);
            if (!remembered || !name || !description) return;
            // Set before the width check, so even a strip left unsized is restored later.
            changed = true;
            var nameRect = name.rectTransform;
            // The name is pinned to a fixed band at the top and keeps its remembered horizontal
            // anchors and offsets.
            nameRect.anchorMin = new Vector2(this.name.anchorMin.x, 1f);
            nameRect.anchorMax = new Vector2(this.name.anchorMax.x, 1f);
            nameRect.offsetMin = new Vector2(this.name.offsetMin.x, -(nameTop + nameHeight));
            nameRect.offsetMax = new Vector2(this.name.offsetMax.x, -nameTop);
            name.alignment = TMPro.TextAlignmentOptions.BottomLeft; // single line, inside the fixed height
            var descRect = description.rectTransform;
            // The description stretches over the full height between the name band and the bottom
            // margin.
            descRect.anchorMin = new Vector2(this.description.anchorMin.x, 0f);
            descRect.anchorMax = new Vector2(this.description.anchorMax.x, 1f);
            descRect.offsetMin = new Vector2(this.description.offsetMin.x, bottom);
            descRect.offsetMax = new Vector2(this.description.offsetMax.x, -(nameTop + nameHeight + gap));
            description.enableAutoSizing = false;
            description.fontSize = textSize;
            description.alignment = TMPro.TextAlignmentOptions.TopLeft;
            float width = descRect.rect.width;
            if (width <= 1f) return; // laid out sideways: the row need not be sized yet
            // Wrapped height of the text at this width, with no height limit. offset is the height
            // the strip adds around the description's parent panel.
            float needed = description.GetPreferredValues(description.text, width, 0).y;
            var window = (RectTransform)descRect.parent;
            float offset = ((RectTransform)transform).rect.height - window.rect.height;
            // With offset 0 and 60 of text, the row needs 0+3+30+2+60+8 = 103, above a base of 96;
            // 40 of text needs 83, so the row stays at 96. Both heights are set to the same value,
            // so the layout gives the row exactly that height.
            float height = Mathf.Max(baseHeight,
                    offset + nameTop + nameHeight + gap + needed + bottom);
            var layout = GetComponent<LayoutElement>() ?? gameObject.AddComponent<LayoutElement>();
            layout.enabled = true;
            layout.minHeight = height;
            layout.preferredHeight = height;
        }
    }
}
