// Stand-in for UnityEngine's Object (the engine): Unity null rules, Destroy, Instantiate (deep copy), finds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId;
        int id = ++nextId;
        internal bool destroyed;
        string objName = "";
        public HideFlags hideFlags;

        // Every live non-GameObject asset-like Object (ScriptableObjects, materials, ...) for finds.
        internal static readonly List<Object> assets = new List<Object>();

        public Object() { if (!(this is GameObject) && !(this is Component)) assets.Add(this); }

        public virtual string name { get => objName; set => objName = value ?? ""; }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (Dead(a) && Dead(b)) return true;
            return false;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        // --- Destroy ---
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (Dead(obj)) return;
            StandIn.Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored, so an asset is destroyed like any scene object. The
        /// Unity editor refuses to destroy an asset unless this is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (Dead(obj)) return;
            obj.DestroyNow();
        }
        internal virtual void DestroyNow() { destroyed = true; assets.Remove(this); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // A child object is handled by moving its whole root hierarchy, with no warning. Unity
            // warns that DontDestroyOnLoad only works for root GameObjects or components on them.
            go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.dontDestroyScene);
        }

        // --- Instantiate ---
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);

        public static Object Instantiate(Object original) => Clone(original, null, false, null, default);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion rot)
        {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = GameObject.CopyTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            Transform t = root.transform;
            if (parent != null) t.SetParent(parent, worldStays);
            else if (srcGo.transform.parent != null) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot; }
            GameObject.CopyFields(map);
            root.ActivateClone();
            return original is GameObject ? root : map[original];
        }

        // Copy of a non-scene Object (ScriptableObject, material, ...): a new instance with its fields copied.
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.id = ++nextId;
            foreach (var f in FieldsOf(GetType(), typeof(Object)))
                f.SetValue(copy, DeepCopy(f.GetValue(this), null, 0));
            assets.Add(copy);
            return copy;
        }

        /// <summary>
        /// Every instance field not marked NonSerialized is yielded, private ones included, so
        /// copies here carry private fields that lack SerializeField. Unity's serializer leaves
        /// such fields out of a clone.
        /// </summary>
        internal static IEnumerable<FieldInfo> FieldsOf(Type t, Type stopAt)
        {
            for (; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsLiteral && !typeof(Delegate).IsAssignableFrom(f.FieldType)) yield return f;
        }

        // Copies a serialized value: Objects are remapped into the copy, lists/arrays/serializable classes copied.
        internal static object DeepCopy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map != null && map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || depth > 8) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(DeepCopy(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(DeepCopy(e, map, depth + 1));
                return nl;
            }
            // Dictionaries are copied entry by entry here, though Unity does not serialize
            // dictionary fields, so its instantiated copies do not carry their contents over.
            if (v is IDictionary d && t.IsGenericType)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d) nd[DeepCopy(e.Key, map, depth + 1)] = DeepCopy(e.Value, map, depth + 1);
                return nd;
            }
            if (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"))
            {
                if (t.IsValueType && t.Namespace == "UnityEngine") return v;
                object n = t.IsValueType ? v : New(t);
                foreach (var f in FieldsOf(t, null))
                    if (!f.IsInitOnly || !t.IsValueType) f.SetValue(n, DeepCopy(f.GetValue(v), map, depth + 1));
                return n;
            }
            return v;
        }

        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch { return System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t); }
        }

        // --- Finds ---
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Gather(typeof(T), includeInactive, false).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Gather(type, false, false).ToArray();
        internal static IEnumerable<Object> Gather(Type type, bool includeInactive, bool withAssets)
        {
            foreach (var go in GameObject.all.ToArray())
            {
                if (go.destroyed || !includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.ToArray())
                    if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
            if (withAssets)
                foreach (var o in assets.ToArray()) if (type.IsInstanceOfType(o) && !o.destroyed) yield return o;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            MonoBehaviour.Call(so, "Awake");
            MonoBehaviour.Call(so, "OnEnable");
            return so;
        }
        internal override void DestroyNow()
        {
            if (destroyed) return;
            MonoBehaviour.Call(this, "OnDisable");
            MonoBehaviour.Call(this, "OnDestroy");
            base.DestroyNow();
        }
    }
}
