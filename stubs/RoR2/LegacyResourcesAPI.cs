// Stand-in for the game's LegacyResourcesAPI (RoR2): assets the game holds under a resource path; a path that nothing holds gives null.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static class LegacyResourcesAPI
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // The game side (the boot) puts its own assets under their paths.
        public static void Register(string path, Object asset) => assets[path] = asset;

        public static T Load<T>(string path) where T : Object
        {
            return path != null && assets.TryGetValue(path, out var asset) ? asset as T : null;
        }
    }
}
