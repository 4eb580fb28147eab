// Stand-in for UnityEngine's AssetBundle (the engine): a bundle file that exists loads; the blank placeholder files hold no assets,
// the blank finalvalley bundle only its scene's placeholder (FinalValleyScene.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        readonly List<string> scenes = new List<string>();
        string path;
        // A blank placeholder bundle's scene: what makes its plainest form.
        Func<GameObject> placeholderScene;

        // The blank placeholder bundles (empty files) that stand for a scene, by file name.
        static readonly Dictionary<string, (string scenePath, Func<GameObject> build)> placeholders = new Dictionary<string, (string, Func<GameObject>)>
        {
            ["finalvalley"] = ("Assets/FinalValley/zfinalvalley.unity", StandIn.FinalValleyScene.Build),
        };

        AssetBundle() { }

        // Null for a missing file, or for a file whose bundle is already loaded (as Unity refuses a second load).
        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            string full = Path.GetFullPath(path);
            loaded.RemoveAll(b => !b);
            if (loaded.Any(b => b.path == full)) { Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded."); return null; }
            var bundle = new AssetBundle { path = full, name = Path.GetFileName(path) };
            if (new FileInfo(full).Length == 0 && placeholders.TryGetValue(bundle.name, out var placeholder))
            {
                bundle.scenes.Add(placeholder.scenePath);
                bundle.placeholderScene = placeholder.build;
            }
            loaded.Add(bundle);
            return bundle;
        }

        // As a scene of that name loads: the objects a loaded placeholder bundle's scene holds, made in it.
        internal static void OpenScene(SceneManagement.Scene scene)
        {
            loaded.RemoveAll(b => !b);
            var bundle = loaded.FirstOrDefault(b => b.placeholderScene != null && b.scenes.Any(s => Path.GetFileNameWithoutExtension(s) == scene.name));
            if (bundle) SceneManagement.SceneManager.MoveGameObjectToScene(bundle.placeholderScene(), scene);
        }

        // The blank placeholder bundles hold no assets.
        public T LoadAsset<T>(string name) where T : Object => null;
        public string[] GetAllScenePaths() => scenes.ToArray();
    }
}
