/*
 * Shows two short-lived views for the first local player: a card when their character is bonded to
 * one it can team up with, and a pop-up when a team-up fires. Update clears its state whenever the
 * run changes or ends. It waits until the local body has been alive and out of intro states for a
 * while, then every half second scans the bonded bodies and queues each team-up not yet announced
 * this run. Queued cards are shown one at a time, and only once the previous card has destroyed
 * itself. Reacted marks a fired team-up as announced, so a later scan does not queue a card for
 * it. Both views build their own overlay canvas through Make and animate and destroy themselves.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DravaRio
{
    // Tells the local player, while they play, that their character has a team-up with a
    // bonded character. The card slides in from the top, and when a team-up fires the two
    // characters involved get a pop-up with its name.
    //
    // Everything is a tween - position, scale, alpha - so it ships with no animation
    // assets at all.

    public static class AllavoTeamUpHud
    {
        /// <summary>
        /// Seconds the body must stay out of intro states before any card is shown; at 60 fps that
        /// is about 150 frames.
        /// </summary>
        private const float calmBeforeShowing = 2.5f;
        /// <summary>
        /// Measured from the moment the previous card was created, not from when it disappeared.
        /// </summary>
        private const float gapBetweenCards = 0.8f;

        /// <summary>
        /// The Run last seen, compared by reference so that a new run is noticed even without a
        /// frame where no run exists.
        /// </summary>
        private static RoR2.Run run;
        /// <summary>
        /// Unscaled seconds since the body last was in an intro state; reset to zero on death or
        /// when the run ends.
        /// </summary>
        private static float calm;
        private static float nextCardAt;
        /// <summary>
        /// Once a card destroys itself, Unity's null check makes this false, which frees the slot
        /// for the next queued card.
        /// </summary>
        private static TeamUpCard card;
        private static float lookAgainAt;
        /// <summary>
        /// Team-up ids already queued or seen firing this run; each team-up gets at most one card
        /// per run.
        /// </summary>
        private static readonly HashSet<string> announced = new HashSet<string>();
        /// <summary>
        /// Pending cards in first-in, first-out order, each remembering which side is the local
        /// character.
        /// </summary>
        private static readonly Queue<(AllavoReactions.TeamUp teamUp, string mine, string theirs)> waiting
            = new Queue<(AllavoReactions.TeamUp, string, string)>();

        internal static void Update()
        {
            // The end of a run clears everything that was announced or still waiting.
            if (!Run.instance)
            {
                run = null;
                announced.Clear();
                waiting.Clear();
                calm = 0f;
                // The card is destroyed here at once rather than left to notice the missing run on
                // its own.
                if (card) UnityEngine.Object.Destroy(card.gameObject);
                return;
            }
            if (run != Run.instance)
            {
                run = Run.instance;
                announced.Clear();
                waiting.Clear();
            }

            // Only the first local user's body is considered.
            var user = LocalUserManager.GetFirstLocalUser();
            CharacterBody body = user?.cachedBody;
            string mine = Allavo.CharacterOf(body);
            // mine is checked first, so body is only dereferenced when CharacterOf produced a
            // name; a dead body resets calm, so the wait starts over after a respawn.
            if (mine == null || !body.healthComponent || !body.healthComponent.alive)
            {
                calm = 0f;
                return;
            }

            // Waits out the intro states - a card that appears over the name plate is unreadable.
            var state = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            // An empty name when there is no machine named Body or it has no state, so both
            // Contains checks fail and calm keeps growing.
            string stateName = state != null && state.state != null ? state.state.GetType().Name : "";
            // Any frame spent in an intro or entrance state puts calm back to 0. It grows before
            // the pause check below, so time on the pause screen still counts.
            calm = stateName.Contains("Intro") || stateName.Contains("Entrance") ? 0f : calm + Time.unscaledDeltaTime;
            if (calm < calmBeforeShowing || PauseManager.PauseScreenIsOpen()) return;

            // Everyone bonded to this body. This runs twice a second, not every frame.
            if (Time.unscaledTime >= lookAgainAt)
            {
                // Set before the scan, so the next scan happens half a second from now however
                // many bonded bodies there are.
                lookAgainAt = Time.unscaledTime + 0.5f;

                var bonded = Allavo.Bonded(body);
                foreach (var other in bonded)
                {
                    string theirs = Allavo.CharacterOf(other);
                    var teamUp = AllavoReactions.Between(mine, theirs);
                    // The id is recorded before queueing. Two bonded bodies of the same character
                    // give the same team-up, so only the first of them produces a card.
                    if (teamUp == null || announced.Contains(teamUp.id)) continue;
                    announced.Add(teamUp.id);
                    waiting.Enqueue((teamUp, mine, theirs));
                }
            }

            // One card at a time, with a short gap between them.
            if (!card && waiting.Count > 0 && Time.unscaledTime >= nextCardAt)
            {
                // The entry is taken off the queue even when Make finds no HUD and returns null.
                var next = waiting.Dequeue();
                card = Make<TeamUpCard>("AllavoTeamUpCard");
                if (card) card.Build(next.teamUp, next.mine, next.theirs, Font());
                // The gap starts counting when the card is created.
                nextCardAt = Time.unscaledTime + gapBetweenCards;
            }
        }

        // The pop-up shown when a team-up fires, to either of the two bodies involved.
        internal static void Reacted(AllavoReactions.TeamUp teamUp, AllavoReactions.Reaction reaction)
        {
            var user = LocalUserManager.GetFirstLocalUser();
            CharacterBody body = user?.cachedBody;
            // Only a reaction whose a or b is the local body produces a pop-up.
            if (!body || (body != reaction.a && body != reaction.b)) return;
            announced.Add(teamUp.id);

            // Pop-ups are not tracked, so several can be on screen at once.
            var pop = Make<TeamUpPop>("AllavoTeamUpPop");
            if (pop) pop.Build(teamUp, Font());
        }

        // The HUD's own font, so this does not look glued on.
        private static TMP_FontAsset Font()
        {
            var hud = HUD.readOnlyInstanceList.Count > 0 ? HUD.readOnlyInstanceList[0] : null;
            // Passing true also searches inactive children; the first label found provides the
            // font.
            var reference = hud ? hud.GetComponentInChildren<TextMeshProUGUI>(true) : null;
            return reference ? reference.font : TMP_Settings.defaultFontAsset;
        }

        // A screen-space canvas of its own, made only while there is a HUD.
        private static T Make<T>(string name) where T : TeamUpView
        {
            // With no HUD, both callers get null and skip Build.
            if (HUD.readOnlyInstanceList.Count == 0) return null;
            var go = new GameObject(name, typeof(RectTransform));
            var view = go.AddComponent<T>();
            // Setup runs before the caller's Build, so the CanvasGroup exists and alpha is 0
            // before the first Update.
            view.Setup();
            return view;
        }
    }

    /// <summary>
    /// The base of both views. Setup creates the overlay canvas and the CanvasGroup, and a subclass
    /// sets font before its Build calls Label.
    /// </summary>
    public abstract class TeamUpView : MonoBehaviour
    {
        protected CanvasGroup whole;
        /// <summary>
        /// When this is null, Label leaves TextMeshPro's default font on the text.
        /// </summary>
        protected TMP_FontAsset font;

        internal void Setup()
        {
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 29;

            var scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            // With a 0.5 match, Unity blends the width and height factors logarithmically: at
            // 3840×1080 they are 2 and 1, so the scale is √2 ≈ 1.41.
            scaler.matchWidthOrHeight = 0.5f;

            // The whole view fades through one CanvasGroup.
            whole = gameObject.AddComponent<CanvasGroup>();
            whole.interactable = false;
            // The view neither takes focus nor catches clicks, so input goes to whatever is
            // underneath.
            whole.blocksRaycasts = false;
            whole.alpha = 0f;
        }

        protected TextMeshProUGUI Label(string name, Transform parent, string text, float size,
                                        Color color, TextAlignmentOptions alignment)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the new object's local layout values instead of preserving its
            // world position.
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

        // A character's portrait inside a ring in their colour.
        protected void Portrait(Transform parent, string character, float x, float y, float size)
        {
            Color colour = AllavoLobby.ColorOf(character);
            // A corner radius of half the size turns the square into a circle.
            var ring = AllavoLobby.Rounded("Ring " + character, parent, colour, size * 0.5f);
            AllavoLobby.Place(ring, x, y, size, size);
            // The inner disc's radius is 3 units smaller, matching the 3 passed to Stretch, so the
            // coloured ring shows as a border.
            var inside = AllavoLobby.Rounded("Inside", ring, new Color(0.08f, 0.08f, 0.1f, 1f), size * 0.5f - 3f);
            AllavoLobby.Stretch(inside, 3f);
            // The Mask clips the portrait to the dark disc, and the disc stays visible behind any
            // transparent parts of the art.
            inside.gameObject.AddComponent<Mask>().showMaskGraphic = true;

            Texture art = AllavoLobby.PortraitOf(character);
            // Without art only the ring and the dark disc are drawn.
            if (art) AllavoLobby.Stretch(AllavoLobby.Picture("Icon", inside, art, Color.white).rectTransform, 0f);
        }
    }

    // The card that slides down from the top of the screen.
    public class TeamUpCard : TeamUpView
    {
        private RectTransform frame;
        private float age;

        /// <summary>
        /// Total life is 0.35 + 7 + 0.7 = 8.05 seconds.
        /// </summary>
        private const float width = 640f, height = 94f;
        private const float slideTime = 0.35f;
        private const float holdTime = 7f;
        private const float fadeTime = 0.7f;

        internal void Build(AllavoReactions.TeamUp teamUp, string mine, string theirs, TMP_FontAsset font)
        {
            this.font = font;

            frame = new GameObject("Frame", typeof(RectTransform)).GetComponent<RectTransform>();
            frame.SetParent(transform, false);
            frame.anchorMin = frame.anchorMax = new Vector2(0.5f, 1f);
            frame.pivot = new Vector2(0.5f, 1f);
            frame.sizeDelta = new Vector2(width, height);
            // Anchor and pivot are both at the top centre, so y = -150 puts the frame's top edge
            // 150 units below the top of the screen.
            frame.anchoredPosition = new Vector2(0f, -150f);

            AllavoLobby.Stretch(AllavoLobby.Rounded("Back", frame,
                new Color(0.04f, 0.04f, 0.06f, 0.74f), 14f), 0f);
            Color a = AllavoLobby.ColorOf(teamUp.a);
            Color b = AllavoLobby.ColorOf(teamUp.b);
            AllavoLobby.Place(AllavoLobby.Box("LineA", frame, a), 18f, height - 7f, 302f, 3f);
            // The two lines run 302 units each, from 18 to 320 and from 320 to 622, which leaves
            // 18 units at each end of the 640-wide frame.
            AllavoLobby.Place(AllavoLobby.Box("LineB", frame, b), 320f, height - 7f, 302f, 3f);

            // The other character is drawn first, so your own portrait sits over it.
            string other = mine == teamUp.a ? teamUp.b : teamUp.a;
            Portrait(frame, other, 64f, 14f, 62f);
            // At x = 64 and x = 16 with size 62, the two portraits overlap by 14 units.
            Portrait(frame, mine, 16f, 14f, 62f);

            string lead = AllavoBook.Pick("TEAM-UP DISPONIBLE", "TEAM-UP AVAILABLE");
            var title = Label("Title", frame, "<color=#F29A3A><b>" + lead + "</b></color>  "
                + "<color=#8C8785>·</color>  <b>" + teamUp.name.Now + "</b>",
                21f, Color.white, TextAlignmentOptions.Left);
            title.enableAutoSizing = true;
            title.fontSizeMin = 15f;
            title.fontSizeMax = 21f;
            // A single line that shrinks from 21 down to 15 to fit 640 - 164 = 476 units.
            title.enableWordWrapping = false;
            title.characterSpacing = 1f;
            AllavoLobby.Place(title.rectTransform, 146f, 12f, width - 164f, 28f);

            var recipe = Label("Recipe", frame, teamUp.recipe.Now, 16f,
                new Color(0.84f, 0.82f, 0.8f, 1f), TextAlignmentOptions.TopLeft);
            // The recipe keeps word wrapping and shrinks from 16 down to 12 to fit its 476×42 box.
            recipe.enableAutoSizing = true;
            recipe.fontSizeMin = 12f;
            recipe.fontSizeMax = 16f;
            AllavoLobby.Place(recipe.rectTransform, 146f, 42f, width - 164f, 42f);

            AllavoScroll.Sound("Play_UI_menuClick");
        }

        private void Update()
        {
            // frame is null until Build has run.
            if (!frame) return;
            age += Time.unscaledDeltaTime;

            float slide = Mathf.Clamp01(age / slideTime);
            // This is a quadratic ease-out. At age 0.175, slide is 0.5 and eased is 0.75, so y =
            // -150 + 18 × 0.25 = -145.5, settling from -132 to -150.
            float eased = 1f - (1f - slide) * (1f - slide);
            frame.anchoredPosition = new Vector2(0f, -150f + 18f * (1f - eased));

            float fade;
            // Alpha follows the slide in, stays at 1 during the hold because eased is clamped,
            // then falls linearly: at age 7.7, (7.7 - 7.35) / 0.7 = 0.5.
            if (age < slideTime + holdTime) fade = eased;
            else fade = 1f - Mathf.Clamp01((age - slideTime - holdTime) / fadeTime);
            whole.alpha = fade;

            // Besides expiring, the card also goes as soon as no run exists.
            if (age >= slideTime + holdTime + fadeTime || !Run.instance) Destroy(gameObject);
        }
    }

    // Shown to either of the two characters when a team-up fires.
    public class TeamUpPop : TeamUpView
    {
        private RectTransform frame;
        private float age;

        private const float punchTime = 0.18f;
        private const float holdTime = 1.5f;
        /// <summary>
        /// Total life is 0.18 + 1.5 + 0.45 = 2.13 seconds.
        /// </summary>
        private const float fadeTime = 0.45f;

        internal void Build(AllavoReactions.TeamUp teamUp, TMP_FontAsset font)
        {
            this.font = font;

            frame = new GameObject("Frame", typeof(RectTransform)).GetComponent<RectTransform>();
            frame.SetParent(transform, false);
            frame.anchorMin = frame.anchorMax = new Vector2(0.5f, 0.5f);
            frame.pivot = new Vector2(0.5f, 0.5f);
            frame.sizeDelta = new Vector2(700f, 90f);
            // Centred horizontally and 190 units above the screen centre.
            frame.anchoredPosition = new Vector2(0f, 190f);

            Color a = AllavoLobby.ColorOf(teamUp.a);
            Color b = AllavoLobby.ColorOf(teamUp.b);

            var word = Label("Word", frame,
                "TEAM-UP", 15f,
                new Color(0.95f, 0.6f, 0.23f, 1f), TextAlignmentOptions.Center);
            word.fontStyle = FontStyles.Bold;
            word.characterSpacing = 10f;
            AllavoLobby.Place(word.rectTransform, 0f, 0f, 700f, 22f);

            // The name is graded between both characters' colours, so it reads as a pair.
            var name = Label("Name", frame, teamUp.name.Now, 34f, Color.white, TextAlignmentOptions.Center);
            name.fontStyle = FontStyles.Bold;
            name.enableWordWrapping = false;
            name.enableVertexGradient = true;
            // VertexGradient takes top-left, top-right, bottom-left, bottom-right. The left side
            // comes from a's colour and the right from b's; the top is lifted 55% toward white and
            // the bottom 20%.
            name.colorGradient = new VertexGradient(Color.Lerp(a, Color.white, 0.55f), Color.Lerp(b, Color.white, 0.55f),
                                                    Color.Lerp(a, Color.white, 0.2f), Color.Lerp(b, Color.white, 0.2f));
            name.outlineWidth = 0.18f;
            name.outlineColor = new Color32(10, 8, 12, 220);
            // Sits directly under the 22-unit TEAM-UP line.
            AllavoLobby.Place(name.rectTransform, 0f, 22f, 700f, 46f);
        }

        private void Update()
        {
            if (!frame) return;
            age += Time.unscaledDeltaTime;

            // Punch in from big to its real size, then hold and fade.
            float t = Mathf.Clamp01(age / punchTime);
            // Scale eases from 1.25 down to 1. At age 0.09, t is 0.5, so scale = 1.25 - 0.25 ×
            // 0.75 = 1.0625.
            float scale = Mathf.Lerp(1.25f, 1f, 1f - (1f - t) * (1f - t));
            frame.localScale = Vector3.one * scale;

            float total = punchTime + holdTime;
            // Alpha rises linearly with t, without easing, and then holds at 1 until the fade
            // starts at 1.68 seconds.
            whole.alpha = age < total ? t : 1f - Mathf.Clamp01((age - total) / fadeTime);

            if (age >= total + fadeTime || !Run.instance) Destroy(gameObject);
        }
    }
}
