/*
 * Patches the boss health bar's LateUpdate so that, after the game updates the bar, Draw reads the
 * private current boss group by reflection, looks for a rival with a guard in that group's squad,
 * and hands its guard and colour to a View component kept on the bar's object. The View builds its
 * strip once. It hides the strip and forgets the eased level when no such rival is present, and on
 * each shown frame it repositions, resizes and eases the strip. One static flag turns the whole
 * feature off after any exception.
 */
using System;
using System.Reflection;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DravaRio {
    // A rival's guard, shown as a strip under the boss health bar, in the rival's guard colour, easing toward the
    // guard's current level. UI only: nothing here decides anything in the fight.
    internal static class AllavoGuardBar {
        /// <summary>
        /// Looked up once by name; if the field is missing, currentGroup is null and Draw treats
        /// every frame as having no rival, so the strip stays hidden.
        /// </summary>
        static readonly FieldInfo currentGroup = typeof(HUDBossHealthBarController).GetField("currentBossGroup", BindingFlags.Instance | BindingFlags.NonPublic);
        static bool failed;

        // The first failure is logged and the strip is not drawn again, so the normal boss bar keeps working.
        internal static void Init() {
            On.RoR2.UI.HUDBossHealthBarController.LateUpdate += (orig, self) => {
                orig(self);
                if (failed) return;
                try { Draw(self); }
                catch (Exception e) { failed = true; Log.Error("guard bar: " + e); }
            };
        }

        // Runs after the boss bar's own update, so the bar is already where it will be this frame.
        static void Draw(HUDBossHealthBarController self) {
            var group = currentGroup != null ? currentGroup.GetValue(self) as BossGroup : null;
            AllavoRivalBoss rival = group ? GuardOf(group) : null;
            var view = self.GetComponent<View>();
            if (!rival) {
                if (view) view.Hide();
                return;
            }
            // The View is added on the first frame with a rival and reused after that.
            if (!view) view = self.gameObject.AddComponent<View>();
            view.Show(self, rival.guard, rival.guardColor);
        }

        // The rival with a guard whose body's master is a member of this boss group's squad, or null.
        static AllavoRivalBoss GuardOf(BossGroup group) {
            var squad = group.combatSquad;
            if (!squad) return null;
            foreach (var rival in AllavoRivalBoss.instances) {
                CharacterMaster master = rival && rival.body ? rival.body.master : null;
                // A negative guard counts as no guard, so that rival is passed over; the first
                // match in instances wins.
                if (master && rival.guard >= 0 && squad.ContainsMember(master)) return rival;
            }
            return null;
        }

        class View : MonoBehaviour {
            const float height = 9, gap = 5; // px: the strip and the boss bar's edge under it
            const float ease = 6;            // 1/s toward the guard's level, both ways
            const float flashTime = 0.35f;
            /// <summary>
            /// Shared scratch array that GetWorldCorners fills as bottom-left, top-left, top-right,
            /// bottom-right.
            /// </summary>
            static readonly Vector3[] corners = new Vector3[4];
            RectTransform root, fill;
            Image fillImage, flashImage;
            float shown = -1;               // the level on display, eased; -1 until this fight's first frame.
            float flash;                    // time left of the white flash when the guard breaks.

            internal void Hide() {
                if (root && root.gameObject.activeSelf) root.gameObject.SetActive(false);
                // Resetting to -1 makes the next fight start at its true level, with no easing and
                // no flash.
                shown = -1;
                flash = 0;
            }

            internal void Show(HUDBossHealthBarController bar, float share, Color color) {
                // If Make fails because the bar lacks its container or fill image, nothing is
                // drawn and Make is tried again next frame.
                if (!root && !Make(bar)) return;
                if (!root.gameObject.activeSelf) root.gameObject.SetActive(true);
                // Placed under the boss bar's fill rect, as wide as it is this frame.
                RectTransform track = bar.fillRectImage.rectTransform;
                track.GetWorldCorners(corners);
                // Dividing by the lossy scale turns a world width back into local units; the floor
                // of 1e-4 avoids dividing by zero.
                float scale = Mathf.Max(1e-4f, root.lossyScale.x);
                root.position = corners[0] - track.up * gap * root.lossyScale.y; // the bar's bottom-left corner, down past the gap
                // corners[3] - corners[0] is the bottom edge, so the strip matches the fill rect's
                // world width, e.g. a 400-unit edge at scale 2 gives a sizeDelta.x of 200.
                root.sizeDelta = new Vector2((corners[3] - corners[0]).magnitude / scale, height);
                // A flash when a shown guard drops to nothing; the first frame of a fight (shown at -1) stays quiet.
                if (shown > 0.02f && share <= 0) flash = flashTime;
                // Each frame's step is the remaining gap times ease, at least 0.02 times ease, so
                // large changes close fast and small ones still finish; e.g. from 0.5 to 0.2 at 60
                // fps the first step is 0.3 × 6 / 60 = 0.03.
                shown = shown < 0 ? share : Mathf.MoveTowards(shown, share, Mathf.Max(0.02f, Mathf.Abs(share - shown)) * ease * Time.unscaledDeltaTime);
                // Moving anchorMax.x stretches the fill from the left edge, so a level of 0.25
                // fills a quarter of the strip inside its 1 px inset.
                fill.anchorMax = new Vector2(Mathf.Clamp01(shown), 1);
                // Below 0.004 the fill is switched off rather than drawn as a sliver.
                fillImage.enabled = shown > 0.004f;
                fillImage.color = color;
                flash = Mathf.Max(0, flash - Time.unscaledDeltaTime);
                // The flash fades linearly from 0.9 alpha to clear over flashTime.
                flashImage.color = new Color(1, 1, 1, flash / flashTime * 0.9f);
            }

            bool Make(HUDBossHealthBarController bar) {
                if (!bar.container || !bar.fillRectImage) return false;
                var go = new GameObject("AllavoGuardBar", typeof(RectTransform));
                root = go.GetComponent<RectTransform>();
                // Passing false keeps local placement, so sizes stay in the container's units.
                root.SetParent(bar.container.transform, false);
                // Centre anchors with a top-left pivot let Show set position and sizeDelta
                // directly.
                root.anchorMax = root.anchorMin = new Vector2(0.5f, 0.5f);
                root.pivot = new Vector2(0, 1);
                go.AddComponent<LayoutElement>().ignoreLayout = true; // kept out of the container's layout
                var back = go.AddComponent<Image>();
                back.color = new Color(0.04f, 0.04f, 0.05f, 0.8f);
                back.raycastTarget = false;
                var fillGo = new GameObject("Fill", typeof(RectTransform));
                fill = fillGo.GetComponent<RectTransform>();
                fill.SetParent(root, false);
                fill.anchorMin = Vector2.zero;
                fill.anchorMax = Vector2.one;
                // The fill sits 1 px inside the dark back on every side.
                fill.offsetMin = new Vector2(1, 1);
                fill.offsetMax = new Vector2(-1, -1);
                fillImage = fillGo.AddComponent<Image>();
                fillImage.raycastTarget = false;
                var flashGo = new GameObject("Flash", typeof(RectTransform));
                var flashRect = flashGo.GetComponent<RectTransform>();
                flashRect.SetParent(root, false);
                flashRect.anchorMin = Vector2.zero;
                flashRect.anchorMax = Vector2.one;
                // The flash covers the whole strip, inset included.
                flashRect.offsetMin = flashRect.offsetMax = Vector2.zero;
                flashImage = flashGo.AddComponent<Image>();
                flashImage.raycastTarget = false;
                flashImage.color = Color.clear;
                return true;
            }

            void OnDestroy() {
                // root is parented to the container, not to this object, so it is destroyed here
                // along with the View.
                if (root) Destroy(root.gameObject);
            }
        }
    }
}
