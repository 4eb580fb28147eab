// Stand-in for UnityEngine's GameObject (the engine): components, hierarchy activity, lifecycle, tree copy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool activeSelfValue = true, dying;
        internal Scene sceneValue;
        /// <summary>
        /// layer takes any int in this stub; Unity's layer setter accepts only 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer;
        public string tag = "Untagged";
        Transform transformValue;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneValue = SceneManager.GetActiveScene();
            all.Add(this);
            Type tt = components?.FirstOrDefault(c => typeof(Transform).IsAssignableFrom(c)) ?? typeof(Transform);
            transformValue = (Transform)Attach(tt);
            if (components != null)
                foreach (var c in components) if (!typeof(Transform).IsAssignableFrom(c)) AddComponent(c);
        }

        public Transform transform => transformValue;
        public Scene scene => sceneValue;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transformValue.parent == null || transformValue.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // A destroyed object is silently ignored here, whereas in Unity SetActive on a
            // destroyed GameObject throws MissingReferenceException.
            if (value == activeSelfValue || destroyed) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            bool now = activeInHierarchy;
            if (was != now) ActivationChanged(now);
        }

        // Runs Awake/OnEnable (or OnDisable) on the subtree whose activity changed.
        internal void ActivationChanged(bool now)
        {
            foreach (var go in Subtree(this))
                foreach (var c in go.components.ToArray())
                    if (now) c.OnActivated(); else c.OnDeactivated();
        }
        // The objects under root (root first) that follow root's activity (i.e. activeSelf true).
        static IEnumerable<GameObject> Subtree(GameObject root)
        {
            yield return root;
            foreach (var ch in root.transform.children.ToArray())
                if (ch.gameObject.activeSelf)
                    foreach (var g in Subtree(ch.gameObject)) yield return g;
        }

        internal void ActivateClone()
        {
            if (activeInHierarchy) ActivationChanged(true);
        }

        internal void MoveToScene(Scene s)
        {
            sceneValue = s;
            foreach (var ch in transform.children) ch.gameObject.MoveToScene(s);
        }

        // --- Components ---
        Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectValue = this;
            components.Add(c);
            if (c is MonoBehaviour mb) StandIn.Engine.Register(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            // A destroyed object gives null here, whereas Unity throws MissingReferenceException
            // when AddComponent is called on a destroyed GameObject.
            if (destroyed) return null;
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(transformValue)) return null;
                ReplaceTransform(componentType);
                return transformValue;
            }
            var c = Attach(componentType);
            if (activeInHierarchy) c.OnActivated();
            return c;
        }

        // Swaps the plain Transform for a derived one (e.g. RectTransform), keeping hierarchy and pose.
        internal void ReplaceTransform(Type type)
        {
            var old = transformValue;
            components.Remove(old);
            var t = (Transform)Activator.CreateInstance(type, true);
            t.gameObjectValue = this;
            components.Insert(0, t);
            transformValue = t;
            t.TakeOver(old);
            old.destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var r = new List<Component>();
            Collect(this, type, includeInactive, r);
            return r.ToArray();
        }
        static void Collect(GameObject go, Type type, bool includeInactive, List<Component> r)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) r.Add(c);
            foreach (var ch in go.transform.children) Collect(ch.gameObject, type, includeInactive, r);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                { var c = t.gameObject.GetComponent(type); if (c != null) return c; }
            return null;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) r.AddRange(t.gameObject.GetComponents<T>());
            return r.ToArray();
        }

        // --- Finds ---
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var go in all)
                    if (!go.destroyed && go.activeInHierarchy && go.transform.parent == null && go.name == parts[0])
                    { var t = go.transform.Find(parts[1]); if (t != null && t.gameObject.activeInHierarchy) return t.gameObject; }
                return null;
            }
            return all.FirstOrDefault(go => !go.destroyed && go.activeInHierarchy && go.name == name);
        }
        // A shape with its collider, plus a MeshFilter and MeshRenderer (the render stand-ins, found by name).
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder) go.AddComponent<CapsuleCollider>();
            else go.AddComponent<BoxCollider>().size = type == PrimitiveType.Plane ? new Vector3(10f, 0f, 10f) : type == PrimitiveType.Quad ? new Vector3(1f, 1f, 0f) : Vector3.one;
            foreach (var n in new[] { "UnityEngine.MeshFilter", "UnityEngine.MeshRenderer" })
            {
                var t = typeof(GameObject).Assembly.GetType(n);
                if (t != null) go.AddComponent(t);
            }
            return go;
        }

        // --- Destroy ---
        internal override void DestroyNow()
        {
            if (destroyed || dying) return;
            dying = true;
            bool wasActive = activeInHierarchy;
            // Its own components go first, so their OnDestroy still finds the children.
            foreach (var c in components.ToArray()) c.DestroyComponent(wasActive);
            foreach (var ch in transform.children.ToArray()) ch.gameObject.DestroyNow();
            transform.DetachFromParent();
            destroyed = true;
            all.Remove(this);
        }

        // --- Copy (Instantiate) ---
        internal static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform.GetType());
            go.activeSelfValue = false; // stays inert until the whole tree is built
            go.layer = src.layer; go.tag = src.tag; go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components)
            {
                if (c.destroyed || c is Transform) continue;
                map[c] = go.Attach(c.GetType());
            }
            foreach (var ch in src.transform.children)
            {
                var cc = CopyTree(ch.gameObject, map);
                cc.transform.SetParent(go.transform, false);
            }
            go.activeSelfValue = src.activeSelfValue;
            return go;
        }

        internal static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (var kv in map.ToArray())
            {
                if (!(kv.Key is Component src)) continue;
                var dst = (Component)kv.Value;
                if (src is Behaviour b) ((Behaviour)dst).enabledValue = b.enabledValue;
                var stop = src is Transform ? typeof(Transform) : src is MonoBehaviour ? typeof(MonoBehaviour) : src is Behaviour ? typeof(Behaviour) : typeof(Component);
                foreach (var f in FieldsOf(src.GetType(), stop))
                {
                    if (!Serialized(f)) continue;
                    f.SetValue(dst, DeepCopy(f.GetValue(src), map, 0));
                }
            }
        }

        // Unity copies serialized fields; the engine's own stand-ins hold their state in fields of any kind.
        static bool Serialized(FieldInfo f)
        {
            if (f.DeclaringType.Assembly == typeof(Object).Assembly) return true;
            // A public field marked [NonSerialized] still passes this test and is copied; Unity
            // leaves such a field out of serialization, so Instantiate does not copy it.
            return !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && SerializableType(f.FieldType);
        }
        static bool SerializableType(Type t)
        {
            if (t.IsArray) return SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.Namespace == "UnityEngine" && t.IsValueType || !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }
    }
}
