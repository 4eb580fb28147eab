/*
 * Decides whether player one is driving the menus with a gamepad, or forcePad is set. If so, the
 * D-pad Up hint becomes the game's glyph for the UseKeyItem action, rotated 90 degrees; Down and
 * Left are built at -90 and 180; LabelUp returns the Up hint and Label the Left or Down one. The three hint strings are a
 * shared static cache, rebuilt at most once a second, that falls back to plain text whenever no
 * glyph is found. Dump is a read-out of the anchor glyph and of every binding display on screen.
 */
using RoR2;
using RoR2.UI;
using Rewired;
using TMPro;
using System.Text;
using UnityEngine;

namespace DravaRio {

  // Controller hints: the D-pad directions are drawn as the game's own glyph for one action, rotated, while a
  // pad is the input source; otherwise they stay text.
  public static class AllavoPad {
    // The action whose glyph is rotated into the D-pad hints.
    private const string anchorAction = "UseKeyItem";

    // Player One's event system while a pad drives it (or always, with forcePad); null otherwise.
    public static MPEventSystem PadEventSystem() {
      LocalUser first = LocalUserManager.GetFirstLocalUser();
      MPEventSystem eventSystem = first != null ? first.eventSystem : null;
      // With no local user or event system, pad hints are off even when forcePad is set.
      if (!eventSystem || (!forcePad && eventSystem.currentInputSource != MPEventSystem.InputSource.Gamepad)) return null;
      return eventSystem;
    }
    public static bool forcePad;

    // Diagnostics only: the anchor glyph and every binding display on screen with its label.
    public static string Dump() {
      LocalUser first = LocalUserManager.GetFirstLocalUser();
      MPEventSystem eventSystem = first != null ? first.eventSystem : null;
      if (!eventSystem) return "no event system";
      StringBuilder text = new StringBuilder();
      text.Append("UseKeyItem: " + Glyph(eventSystem, anchorAction) + " | ");
      foreach (InputBindingDisplayController display in UnityEngine.Object.FindObjectsOfType<InputBindingDisplayController>()) {
        TMP_Text label = display.GetComponent<TMP_Text>();
        text.Append(display.name + ": " + display.actionName + " " + display.axisRange + " '" + (label ? label.text : "") + "' | ");
      }
      return text.ToString();
    }

    // The hint texts, refreshed at most once a second.
    private static readonly string[] shown = { "D-Down", "D-Left", "D-Up" };
    private static float shownAt = -10;

    // The D-pad Up hint while a pad is in use, the given key text otherwise.
    public static string LabelUp(string keyText) {
      MPEventSystem eventSystem = PadEventSystem();
      if (!eventSystem) return keyText;
      // On the first call shownAt is -10, so a refresh always happens. Later calls within a second
      // reuse the cache, so a changed binding can take up to a second to show.
      if (Time.unscaledTime - shownAt > 1f) { shownAt = Time.unscaledTime; Refresh(eventSystem); }
      return shown[2];
    }

    // The D-pad Left (left) or Down hint while a pad is in use, the given key text otherwise.
    public static string Label(string keyText, bool left) {
      MPEventSystem eventSystem = PadEventSystem();
      if (!eventSystem) return keyText;
      if (Time.unscaledTime - shownAt > 1f) { shownAt = Time.unscaledTime; Refresh(eventSystem); }
      return left ? shown[1] : shown[0];
    }

    // The gamepad glyph sprite for an action, or null when there is none or the lookup fails.
    public static string Glyph(MPEventSystem eventSystem, string action, AxisRange range = AxisRange.Full) {
      try {
        string sprite = Glyphs.GetGlyphString(eventSystem, action, range, MPEventSystem.InputSource.Gamepad, false);
        // Only results that start as TextMeshPro sprite tags count as glyphs; any other text from
        // the lookup is rejected, so the caller keeps its own label.
        return !string.IsNullOrEmpty(sprite) && sprite.StartsWith("<sprite") ? sprite : null;
      } catch { return null; }
    }

    private static void Refresh(MPEventSystem eventSystem) {
      // Resetting first means a failed lookup leaves the text labels, not glyphs left over from an
      // earlier refresh.
      shown[0] = "D-Down"; shown[1] = "D-Left"; shown[2] = "D-Up";
      try {
        string anchor = Glyph(eventSystem, anchorAction);
        if (anchor == null) return;
        shown[0] = "<rotate=-90>" + anchor + "</rotate>";
        shown[1] = "<rotate=180>" + anchor + "</rotate>";
        shown[2] = "<rotate=90>" + anchor + "</rotate>";
      } catch { /* hints stay text */ }
    }

  }
}
