// Stand-in for UnityEngine's small host types (the engine): Screen, Resources, QualitySettings, ColorUtility, curves, gradients.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

    public static class Screen
    {
        /// <summary>
        /// These default to a fixed 1920 by 1080 and a host can set them, unlike Unity, where they
        /// report the real window or display size and cannot be set.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class QualitySettings
    {
        /// <summary>
        /// This is always Linear here, whatever the project uses, unlike Unity, which reports the
        /// project's chosen color space.
        /// </summary>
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
    }

    // Hermite-interpolated curve over its keys, clamped outside them.
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve(params Keyframe[] keys) { this.keys = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }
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
    }
}
