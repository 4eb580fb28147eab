// Stand-in for UnityEngine's Material and Shader (the engine): properties really held per material; shaders known by name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        // Shaders Unity always has; any other name is found only once defined (Define) or loaded.
        static readonly string[] builtIn = { "Standard", "Sprites/Default", "Unlit/Color", "Unlit/Texture", "UI/Default", "Hidden/InternalErrorShader" };
        static readonly Dictionary<string, (string, ShaderPropertyType)[]> builtInProps = new Dictionary<string, (string, ShaderPropertyType)[]>
        {
            ["Standard"] = new[] { ("_Color", ShaderPropertyType.Color), ("_MainTex", ShaderPropertyType.Texture), ("_Glossiness", ShaderPropertyType.Range), ("_Metallic", ShaderPropertyType.Range), ("_EmissionColor", ShaderPropertyType.Color) },
            ["Sprites/Default"] = new[] { ("_MainTex", ShaderPropertyType.Texture), ("_Color", ShaderPropertyType.Color) },
            ["Unlit/Color"] = new[] { ("_Color", ShaderPropertyType.Color) },
            ["Unlit/Texture"] = new[] { ("_MainTex", ShaderPropertyType.Texture) },
            ["UI/Default"] = new[] { ("_MainTex", ShaderPropertyType.Texture), ("_Color", ShaderPropertyType.Color) },
        };
        static readonly List<Shader> known = new List<Shader>();

        internal readonly List<(string name, ShaderPropertyType type, string description)> properties = new List<(string, ShaderPropertyType, string)>();

        Shader() { }

        // Declares a shader by name with its properties (the game side or a test stands in for shader assets this way).
        public static Shader Define(string name, params (string name, ShaderPropertyType type)[] properties)
        {
            var s = new Shader { name = name };
            foreach (var p in properties) s.properties.Add((p.name, p.type, p.name));
            known.Add(s);
            return s;
        }

        public static Shader Find(string name)
        {
            known.RemoveAll(s => !s);
            var found = known.FirstOrDefault(s => s.name == name);
            if (found || !builtIn.Contains(name)) return found;
            return Define(name, builtInProps.TryGetValue(name, out var p) ? p : new (string, ShaderPropertyType)[0]);
        }

        public static int PropertyToID(string name)
        {
            // Ids here count up from 1 in order of first request; Unity's ids are arbitrary and
            // can differ between runs, so no code should rely on these values.
            lock (ids) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
        }

        public int GetPropertyCount() => properties.Count;
        public string GetPropertyName(int index) => properties[index].name;
        public ShaderPropertyType GetPropertyType(int index) => properties[index].type;
        public string GetPropertyDescription(int index) => properties[index].description;
        public int FindPropertyIndex(string name) => properties.FindIndex(p => p.name == name);

    }

    public class Material : Object
    {
        Shader shaderValue;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shaderValue = source.shaderValue;
            foreach (var kv in source.values) values[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
            name = source.name;
        }

        // A missing shader falls back to the error shader, as in Unity.
        public Shader shader { get => shaderValue; set => shaderValue = value ? value : Shader.Find("Hidden/InternalErrorShader"); }

        // As in Unity, the shader alone answers: a value set on a property it lacks doesn't count.
        public bool HasProperty(string name) => shaderValue && shaderValue.FindPropertyIndex(name) >= 0;

        T Get<T>(string name, T fallback) => values.TryGetValue(name, out var v) && v is T t ? t : fallback;
        public void SetFloat(string name, float value) => values[name] = value;
        /// <summary>
        /// An unset property reads 0 in this stub, whereas Unity gives the shader's default value
        /// for it.
        /// </summary>
        public float GetFloat(string name) => values.TryGetValue(name, out var v) ? v is float f ? f : v is int i ? i : 0f : 0f;
        public void SetInt(string name, int value) => values[name] = (float)value;
        public void SetColor(string name, Color value) => values[name] = value;
        /// <summary>
        /// An unset color reads as clear black (all zero) in this stub, whereas Unity gives the
        /// shader's default, such as white for the Standard shader's _Color.
        /// </summary>
        public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Vector4 w ? (Color)w : Get(name, default(Color));
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetTexture(string name, Texture value) => values[name] = value;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }
}
