/*
 * Manages a per-character tutorial scroll during a run, using three config entries: a toggle key,
 * an auto-show switch, and a text record of the page revision each character has been shown.
 * Update clears per-run progress when the run changes or ends, and removes the scroll while the
 * local body has no page or is dead. It also times how long the body has been out of intro states
 * and handles the toggle and stamp inputs. It unrolls the scroll by itself once per character per
 * run when the saved revision is older than the page's. Rows completed this run live in done;
 * Stamp passes each new one to the scroll, and wall-holding is detected by raycasts while a scroll
 * exists. Init must run before Update does anything.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace DravaRio
{
    // The character's tutorial, shown as a scroll on its own canvas while playing.
    // Rows are ticked off as the player does what they describe.

    public static class AllavoTutorial
    {
        // How long a scroll may be read before it rolls itself back up.
        private const float autoCloseAfter = 90f;     // seconds
        /// <summary>
        /// Read only through CloseAfterDone.
        /// </summary>
        private const float closeAfterDone = 3f;

        // The scroll unrolls by itself once per character, once the player has been
        // out of the intro for this long, unless the player has switched that off.
        // After that it lives on the key.
        private const float calmBeforeShowing = 1.5f;   // seconds

        private static ConfigEntry<KeyboardShortcut> toggleKey;
        private static ConfigEntry<bool> showFirstTime;

        // Which characters' scrolls have been seen, and at which revision of them - a
        // page whose revision has been raised comes back on its own.
        private static ConfigEntry<string> seenEntry;
        /// <summary>
        /// Character name to the last revision shown; Seen treats a missing name as 0.
        /// </summary>
        private static readonly Dictionary<string, int> seen = new Dictionary<string, int>();

        private static AllavoScroll scroll;
        /// <summary>
        /// Kept across closing and reopening the scroll, and cleared only when the run changes or
        /// ends.
        /// </summary>
        internal static readonly HashSet<TutorialRow> done = new HashSet<TutorialRow>();
        /// <summary>
        /// The body the wall timer belongs to.
        /// </summary>
        private static CharacterBody watched;
        /// <summary>
        /// Limits automatic showing to once per character per run; seen limits it across sessions.
        /// </summary>
        private static readonly HashSet<string> autoShown = new HashSet<string>();
        private static Run progressRun;
        private static float calm;
        private static float wallTime;

        internal static void Init(ConfigFile config)
        {
            toggleKey = config.Bind("Tutorial", "Tutorial key",
                new KeyboardShortcut(KeyCode.F1),
                "Hides the character's tutorial scroll and brings it back (on a gamepad, D-pad up)");
            showFirstTime = config.Bind("Tutorial", "Show the scroll the first time", true,
                "Unrolls the tutorial scroll by itself the first time you play each character "
                + "(and again after an update that changes it)");
            seenEntry = config.Bind("Tutorial", "Scrolls seen", "",
                "Written by the mod: which characters' scrolls you have already seen. "
                + "Delete the text to see them all again");
            // Load fills seen from the saved text as soon as the entry is bound.
            Load();
        }

        private static void Load()
        {
            seen.Clear();
            // The format is name=revision joined by ';'. For example, "A=3;B=1" gives seen[A] = 3
            // and seen[B] = 1.
            foreach (string entry in (seenEntry.Value ?? "").Split(';'))
            {
                int at = entry.IndexOf('=');
                // Entries with no '=', an empty name, or a revision that is not an integer are
                // skipped. A repeated name keeps its last value.
                if (at > 0 && int.TryParse(entry.Substring(at + 1), out int revision))
                {
                    seen[entry.Substring(0, at)] = revision;
                }
            }
        }

        private static void Save()
        {
            var text = new System.Text.StringBuilder();
            foreach (var kvp in seen)
            {
                if (text.Length > 0) text.Append(';');
                // Written back in the same name=revision format that Load reads.
                text.Append(kvp.Key).Append('=').Append(kvp.Value);
            }
            seenEntry.Value = text.ToString();
        }

        private static int Seen(string character)
        {
            // Returns 0 for an unseen character, so any page with a revision above 0 counts as
            // unseen.
            return seen.TryGetValue(character, out int revision) ? revision : 0;
        }

        // Clearing the record is what lets the scroll come round again for a character
        // that has been shown one.
        public static void Replay(string character)
        {
            if (!AllavoTutorialBook.Has(character)) return;
            // Sets 0 instead of removing the name. autoShown is left alone, so within the current
            // run the scroll only comes back for a character not yet auto-shown this run.
            seen[character] = 0;
            Save();
        }

        // So the menu can say which key to press.
        internal static string KeyText() => toggleKey.Value.MainKey.ToString();

        internal static void Update()
        {
            if (toggleKey == null) return;   // Init has not run this session

            if (!Run.instance)
            {
                Remove();
                Unwatch();
                done.Clear();
                autoShown.Clear();
                progressRun = null;
                return;
            }

            // A new run starts the ticked rows and the automatic showing over.
            if (progressRun != Run.instance)
            {
                progressRun = Run.instance;
                done.Clear();
                autoShown.Clear();
            }

            var user = LocalUserManager.GetFirstLocalUser();
            CharacterBody body = user?.cachedBody;
            // character is null without a body, and page is null when the character has no
            // tutorial.
            string character = body ? Allavo.CharacterOf(body) : null;
            AllavoTutorialBook.Page page = character != null ? AllavoTutorialBook.Of(character) : null;
            bool playing = body && body.healthComponent && body.healthComponent.alive;

            if (page == null || !playing)
            {
                Remove();
                Unwatch();
                // Resetting calm makes the first-time wait start over after a respawn.
                calm = 0f;
                return;
            }
            Watch(body);

            // Changing character mid-run swaps the scroll.
            if (scroll && scroll.body != body) Remove();

            // There is no "intro finished" event, so the body state machine's current
            // state is checked for an intro or entrance state instead.
            var state = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            string stateName = state != null && state.state != null ? state.state.GetType().Name : "";
            bool busy = stateName.Contains("Intro") || stateName.Contains("Entrance");
            // Any frame in an intro or entrance state sets calm back to 0.
            calm = busy ? 0f : calm + Time.unscaledDeltaTime;

            // Any selected UI object in the local user's event system blocks both the toggle and
            // the stamp input.
            bool typing = user.eventSystem && user.eventSystem.currentSelectedGameObject;
            bool paused = PauseManager.PauseScreenIsOpen();

            // The key opens the scroll and, with it open, closes it again; a gamepad
            // button does the same. Another key or gamepad button ticks the form row.
            if (!typing && !paused)
            {
                if (KeyPressed(user))
                {
                    // An open scroll closes, whether or not an intro is running. Otherwise Show
                    // builds a fresh scroll, but never during an intro.
                    if (scroll && scroll.IsOpen) scroll.Close();
                    else if (!busy) Show(character, body, page);
                }
                // The X key is fixed here and is not read from the config.
                if (Input.GetKeyDown(KeyCode.X) || PadPressed(user, 22))
                {
                    Stamp(TutorialRow.Form);
                }
            }

            if (!scroll && showFirstTime.Value && calm > calmBeforeShowing && !paused
                && !autoShown.Contains(character) && Seen(character) < page.revision)
            {
                autoShown.Add(character);
                // The record is written before Show. For example, with a saved 1 and a page at
                // revision 2, the scroll shows once and 2 is saved, so 2 < 2 fails in later
                // sessions.
                seen[character] = page.revision;
                Save();
                Show(character, body, page);
            }

            // Wall detection runs only while a scroll exists, open or closed.
            if (scroll) WatchWall(body);
        }

        private static bool KeyPressed(LocalUser user)
            => toggleKey.Value.IsDown() || PadPressed(user, 19);

        // Whether a gamepad template button was pressed this frame on any joystick.
        private static bool PadPressed(LocalUser user, int element)
        {
            var player = user.inputPlayer;
            if (player == null) return false;
            foreach (var joystick in player.controllers.Joysticks)
            {
                // Joysticks without a gamepad template give null and are skipped.
                var template = joystick.GetTemplate<Rewired.IGamepadTemplate>();
                if (template != null && template.GetElement<Rewired.IControllerTemplateButton>(element).justPressed)
                {
                    return true;
                }
            }
            return false;
        }

        // A new body starts the wall timer over.
        private static void Watch(CharacterBody body)
        {
            // Only a different body resets the timer. After Unwatch, watched is null, so the next
            // Watch always resets it.
            if (watched == body) return;
            watched = body;
            wallTime = 0f;
        }

        private static void Unwatch()
        {
            watched = null;
        }

        // Holding jump in the air with a wall within about a metre and a half on any
        // side, for a little under half a second.
        private static void WatchWall(CharacterBody body)
        {
            if (done.Contains(TutorialRow.Wall)) return;
            if (!body.inputBank || !body.characterMotor) return;

            // Letting go of jump or touching the ground restarts the count.
            if (!body.inputBank.jump.down || body.characterMotor.isGrounded)
            {
                wallTime = 0f;
                return;
            }

            bool wall = false;
            for (int i = 0; i < 8; i++)
            {
                // Eight horizontal directions, 45° apart, each cast 1.6 units from the body's
                // centre against world geometry, ignoring triggers.
                var direction = Quaternion.Euler(0f, i * 45f, 0f) * Vector3.forward;
                wall |= Physics.Raycast(body.corePosition, direction, out var hit, 1.6f,
                                        LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                        && Mathf.Abs(hit.normal.y) < 0.35f;
            }

            wallTime = wall ? wallTime + Time.unscaledDeltaTime : 0f;
            // At 60 fps this takes 28 frames in a row. Later frames return early at the done check
            // above.
            if (wallTime > 0.45f) Stamp(TutorialRow.Wall);
        }

        private static void Stamp(TutorialRow row)
        {
            // HashSet.Add returns false for a row already done, so each row ticks once per run and
            // the scroll hears of it once.
            if (!done.Add(row)) return;
            if (scroll) scroll.Stamped(row);
        }

        private static void Show(string character, CharacterBody body, AllavoTutorialBook.Page page)
        {
            var hud = HUD.readOnlyInstanceList.Count > 0 ? HUD.readOnlyInstanceList[0] : null;
            if (!hud) return;
            // Any earlier scroll is destroyed first, so at most one exists.
            Remove();

            // The same font the HUD uses, so the scroll does not look glued on.
            var reference = hud.GetComponentInChildren<TextMeshProUGUI>(true);
            var holder = new GameObject("AllavoScroll", typeof(RectTransform));
            // The holder outlives scene loads, so only the Remove calls in Update end it.
            UnityEngine.Object.DontDestroyOnLoad(holder);
            scroll = holder.AddComponent<AllavoScroll>();
            scroll.Build(character, body, page,
                         reference ? reference.font : TMP_Settings.defaultFontAsset);
        }

        internal static void Remove()
        {
            if (scroll) UnityEngine.Object.Destroy(scroll.gameObject);
            // Clears the reference even when the object is already gone.
            scroll = null;
        }

        internal static float AutoCloseAfter => autoCloseAfter;
        internal static float CloseAfterDone => closeAfterDone;
    }
}
