// Stand-in for MonoMod's generated hooks for RoR2.PickupPickerController: GetInteractability, OnInteractionBegin (MMHOOK_RoR2).
using System.Collections.Generic;
using R = global::RoR2;

namespace On.RoR2
{
    public static class PickupPickerController
    {
        public delegate R.Interactability orig_GetInteractability(R.PickupPickerController self, R.Interactor activator);
        public delegate R.Interactability hook_GetInteractability(orig_GetInteractability orig, R.PickupPickerController self, R.Interactor activator);
        public delegate void orig_OnInteractionBegin(R.PickupPickerController self, R.Interactor activator);
        public delegate void hook_OnInteractionBegin(orig_OnInteractionBegin orig, R.PickupPickerController self, R.Interactor activator);

        static readonly List<hook_GetInteractability> getInteractability = new List<hook_GetInteractability>();
        static readonly List<hook_OnInteractionBegin> onInteractionBegin = new List<hook_OnInteractionBegin>();
        public static event hook_GetInteractability GetInteractability { add => getInteractability.Add(value); remove => getInteractability.Remove(value); }
        public static event hook_OnInteractionBegin OnInteractionBegin { add => onInteractionBegin.Add(value); remove => onInteractionBegin.Remove(value); }

        /// <summary>
        /// Hooks run only through these two calls, but MonoMod detours the controller's own methods
        /// so that any call to them runs the hooks.
        /// </summary>
        internal static R.Interactability CallGetInteractability(orig_GetInteractability body, R.PickupPickerController self, R.Interactor activator)
        {
            orig_GetInteractability f = body;
            foreach (var hook in getInteractability.ToArray()) { var inner = f; f = (s, a) => hook(inner, s, a); }
            return f(self, activator);
        }

        internal static void CallOnInteractionBegin(orig_OnInteractionBegin body, R.PickupPickerController self, R.Interactor activator)
        {
            orig_OnInteractionBegin f = body;
            foreach (var hook in onInteractionBegin.ToArray()) { var inner = f; f = (s, a) => hook(inner, s, a); }
            f(self, activator);
        }
    }
}
