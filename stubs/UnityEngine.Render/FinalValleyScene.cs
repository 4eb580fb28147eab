// Blank placeholder for the Final Valley's scene (zfinalvalley) that the missing `finalvalley` art bundle would hold:
// its plainest form, named objects and no art, made as the scene loads from the blank placeholder bundle (AssetBundle.cs).
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace StandIn
{
    static class FinalValleyScene
    {
        // The FinalValley root with its Sun, the ripple templates, a ground round the pillar, a sky, and a river below the
        // ground at the ways' height (colliders under "Water").
        internal static GameObject Build()
        {
            var root = new GameObject("FinalValley");
            Part(root.transform, "Sun").AddComponent<Light>();
            var templates = Part(root.transform, "Templates").transform;
            Renderer(Part(templates, "Ripple"), "matValley_ripple", "Quanenia/ValleyRipple", ("_MainTex", ShaderPropertyType.Texture), ("_Light", ShaderPropertyType.Float));
            var splash = Part(templates, "Splash");
            splash.AddComponent<ParticleSystem>();
            splash.GetComponent<ParticleSystemRenderer>().sharedMaterial = Mat("matValley_drop", "Quanenia/ValleyRipple");
            var ground = Part(root.transform, "Ground");
            ground.transform.position = new Vector3(0f, -1f, -40f);
            ground.AddComponent<BoxCollider>().size = new Vector3(120f, 2f, 120f);
            Renderer(ground, "matValley_ground", "Quanenia/ValleyGround", ("_Detail", ShaderPropertyType.Float), ("_GrassTint", ShaderPropertyType.Color));
            Renderer(Part(root.transform, "Sky"), "matValley_sky_storm", "Quanenia/ValleySky", ("_Night", ShaderPropertyType.Float), ("_Overcast", ShaderPropertyType.Float));
            var river = Part(Part(root.transform, "Water").transform, "River");
            river.transform.position = new Vector3(0f, -126.5f, -40f);
            river.AddComponent<BoxCollider>().size = new Vector3(120f, 1f, 120f);
            Renderer(river, "matValley_river", "Quanenia/ValleyWater", ("_Foam", ShaderPropertyType.Float));
            return root;
        }

        static GameObject Part(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        // A material of the named shader, defined with its properties the first time.
        static Material Mat(string name, string shader, params (string, ShaderPropertyType)[] properties) =>
            new Material(Shader.Find(shader) ?? Shader.Define(shader, properties.Prepend(("_Color", ShaderPropertyType.Color)).ToArray())) { name = name };

        static void Renderer(GameObject go, string material, string shader, params (string, ShaderPropertyType)[] properties)
        {
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = Mat(material, shader, properties);
        }
    }
}
