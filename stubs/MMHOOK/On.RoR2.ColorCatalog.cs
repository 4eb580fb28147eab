// Stand-in for MonoMod's generated hooks for RoR2.ColorCatalog: GetColor, GetColorHexString (MMHOOK_RoR2).
using System.Collections.Generic;
using R = global::RoR2;

namespace On.RoR2
{
    public static class ColorCatalog
    {
        public delegate UnityEngine.Color32 orig_GetColor(R.ColorCatalog.ColorIndex colorIndex);
        public delegate UnityEngine.Color32 hook_GetColor(orig_GetColor orig, R.ColorCatalog.ColorIndex colorIndex);
        public delegate string orig_GetColorHexString(R.ColorCatalog.ColorIndex colorIndex);
        public delegate string hook_GetColorHexString(orig_GetColorHexString orig, R.ColorCatalog.ColorIndex colorIndex);

        static readonly List<hook_GetColor> getColor = new List<hook_GetColor>();
        static readonly List<hook_GetColorHexString> getColorHexString = new List<hook_GetColorHexString>();
        public static event hook_GetColor GetColor { add => getColor.Add(value); remove => getColor.Remove(value); }
        public static event hook_GetColorHexString GetColorHexString { add => getColorHexString.Add(value); remove => getColorHexString.Remove(value); }

        /// <summary>
        /// Hooks run only through these two calls, but MonoMod detours the catalog's own methods so
        /// that any caller runs them.
        /// </summary>
        internal static UnityEngine.Color32 CallGetColor(orig_GetColor body, R.ColorCatalog.ColorIndex index)
        {
            orig_GetColor f = body;
            foreach (var hook in getColor.ToArray()) { var inner = f; f = i => hook(inner, i); }
            return f(index);
        }

        internal static string CallGetColorHexString(orig_GetColorHexString body, R.ColorCatalog.ColorIndex index)
        {
            orig_GetColorHexString f = body;
            foreach (var hook in getColorHexString.ToArray()) { var inner = f; f = i => hook(inner, i); }
            return f(index);
        }
    }
}
