// Stand-in for UnityEngine's small host types (the engine): Screen, Resources, QualitySettings, ColorUtility, curves, gradients.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class QualitySettings
    {
        public static ColorSpace activeColorSpace => ColorSpace.Linear;
        public static float shadowDistance { get; set; } = 150f;
    }

    public static class Resources
    {
        // Every object and asset the engine holds, active or not.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Gather(typeof(T), true, true).Cast<T>().ToArray();
    }

    public static class ColorUtility
    {
        static string H(float f) => ((byte)Math.Round(Mathf.Clamp01(f) * 255f)).ToString("X2");
        public static string ToHtmlStringRGB(Color c) => H(c.r) + H(c.g) + H(c.b);
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    // Hermite-interpolated curve over its keys, clamped outside them.
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve(params Keyframe[] keys) { this.keys = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            if (t >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
            int i = 0;
            while (keys[i + 1].time < t) i++;
            var a = keys[i]; var b = keys[i + 1];
            float dt = b.time - a.time, s = dt > 0f ? (t - a.time) / dt : 0f;
            float s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }

    public enum GradientMode { Blend, Fixed }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }
    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode;
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
        public Color Evaluate(float t)
        {
            var c = Sample(colorKeys.Select(k => (k.time, (Vector4)k.color)).ToArray(), t);
            var a = Sample(alphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0, 0, 0))).ToArray(), t);
            return new Color(c.x, c.y, c.z, a.x);
        }
        Vector4 Sample((float time, Vector4 v)[] keys, float t)
        {
            if (keys.Length == 0) return Vector4.one;
            keys = keys.OrderBy(k => k.time).ToArray();
            if (t <= keys[0].time) return keys[0].v;
            for (int i = 0; i + 1 < keys.Length; i++)
                if (t <= keys[i + 1].time)
                {
                    if (mode == GradientMode.Fixed) return keys[i + 1].v;
                    float span = keys[i + 1].time - keys[i].time;
                    return Vector4.Lerp(keys[i].v, keys[i + 1].v, span > 0f ? (t - keys[i].time) / span : 1f);
                }
            return keys[keys.Length - 1].v;
        }
    }
}
