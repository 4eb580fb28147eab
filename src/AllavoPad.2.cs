using System.Text;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace DravaRio
{
    // The pad's button glyph for the anchor action, as Rewired reports it.
    public static class AllavoPad
    {
        // The action whose pad glyph is shown.
        private const string anchorAction = "UseKeyItem";

        // Overrides the input-source check.
        public static bool forcePad;

        // The event system the controlled player's own UI is driven by, but only when the
        // pad is its current input source (null otherwise, and on an absent system).
        public static MPEventSystem PadEventSystem()
        {
            var user = LocalUserManager.GetFirstLocalUser();
            var eventSystem = user?.eventSystem;
            if( !eventSystem || ( !forcePad && eventSystem.currentInputSource != MPEventSystem.InputSource.Gamepad ) )
                return null;
            return eventSystem;
        }

        // What the anchor key reads as right now, and what InputBindingDisplayControllers
        // are present showing what.
        public static string Dump()
        {
            var user = LocalUserManager.GetFirstLocalUser();
            var eventSystem = user?.eventSystem;
            if( !eventSystem )
                return "no event system";
            var sb = new StringBuilder();
            sb.Append( $"{anchorAction}: {Glyph( eventSystem, anchorAction )} | " );
            foreach( var binding in Object.FindObjectsOfType<InputBindingDisplayController>() )
            {
                var text = binding.GetComponent<TMP_Text>();
                sb.Append( $"{binding.name}: {binding.actionName} {binding.axisRange} '{( text ? text.text : "" )}' | " );
            }
            return sb.ToString();
        }

        // The sprite tag of an action's pad glyph; null when there is none.
        public static string Glyph( MPEventSystem eventSystem, string action, Rewired.AxisRange range = default )
        {
            try
            {
                var glyph = Glyphs.GetGlyphString( eventSystem, action, range, MPEventSystem.InputSource.Gamepad, false );
                return !string.IsNullOrEmpty( glyph ) && glyph.StartsWith( "<sprite" ) ? glyph : null;
            }
            catch
            {
                return null;
            }
        }

        // The two directions shown: the anchor glyph turned, or plain text without one.
        private static readonly string[] shown = { "D-Down", "D-Left" };
        private static float shownAt = -10f;

        private static void Refresh( MPEventSystem eventSystem )
        {
            shown[0] = "D-Down";
            shown[1] = "D-Left";
            try
            {
                var glyph = Glyph( eventSystem, anchorAction );
                if( glyph == null )
                    return;
                shown[0] = "<rotate=-90>" + glyph + "</rotate>";
                shown[1] = "<rotate=180>" + glyph + "</rotate>";
            }
            catch
            {
            }
        }
    }
}
