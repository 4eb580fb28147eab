// Stand-in for UnityEngine.SceneManagement (the engine): named scenes, LoadScene destroying non-persistent objects and making
// what a loaded bundle's scene of that name holds, scene events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal int handle;
        internal string sceneName;
        public string name => sceneName;
        public bool IsValid() => handle != 0;
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return GameObject.all.Where(g => !g.destroyed && g.transform.parent == null && g.sceneValue.handle == h).ToArray();
        }
        public bool Equals(Scene o) => handle == o.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        static int nextHandle;
        internal static readonly List<Scene> loaded = new List<Scene>();
        static Scene active;
        internal static Scene dontDestroyScene;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager() => ResetScenes();

        static Scene NewScene(string name) => new Scene { handle = ++nextHandle, sceneName = name };

        internal static void ResetScenes()
        {
            loaded.Clear();
            dontDestroyScene = NewScene("DontDestroyOnLoad");
            active = NewScene("");
            loaded.Add(active);
        }

        public static Scene GetActiveScene() => active;
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go && go.transform.parent == null && scene.IsValid()) go.MoveToScene(scene);
        }

        // Single: unloads every loaded scene (destroying its objects, not DontDestroyOnLoad ones) and makes the new one active.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// Loads at once within the call: the old scenes' objects are destroyed immediately and
        /// sceneLoaded fires before LoadScene returns, whereas Unity finishes a LoadScene on the
        /// next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            var scene = NewScene(sceneName);
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in loaded.ToArray()) Unload(s);
                loaded.Add(scene);
                var old = active; active = scene;
                AssetBundle.OpenScene(scene);
                activeSceneChanged?.Invoke(old, scene);
                sceneLoaded?.Invoke(scene, mode);
            }
            else
            {
                loaded.Add(scene);
                AssetBundle.OpenScene(scene);
                sceneLoaded?.Invoke(scene, mode);
            }
        }
        static void Unload(Scene s)
        {
            foreach (var go in s.GetRootGameObjects()) go.DestroyNow();
            loaded.RemoveAll(x => x.handle == s.handle);
            sceneUnloaded?.Invoke(s);
        }
    }
}
