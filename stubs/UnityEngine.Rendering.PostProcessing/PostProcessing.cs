// Stand-in for Unity's post-processing stack (UnityEngine.Rendering.PostProcessing): volumes, profiles, effect settings and their parameters held; no image effect runs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    // A value with an "overridden" flag; Override sets both.
    [Serializable]
    public class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;
        public void Override(T x) { overrideState = true; value = x; }
    }
    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class ColorParameter : ParameterOverride<Color> { }
    [Serializable] public sealed class Vector4Parameter : ParameterOverride<Vector4> { }
    [Serializable] public sealed class TextureParameter : ParameterOverride<Texture> { }

    public enum GradingMode { LowDefinitionRange, HighDefinitionRange, External }
    public enum Tonemapper { None, Neutral, ACES, Custom }
    [Serializable] public sealed class GradingModeParameter : ParameterOverride<GradingMode> { }
    [Serializable] public sealed class TonemapperParameter : ParameterOverride<Tonemapper> { }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true };
    }

    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public GradingModeParameter gradingMode = new GradingModeParameter { value = GradingMode.HighDefinitionRange };
        public TonemapperParameter tonemapper = new TonemapperParameter { value = Tonemapper.None };
        public TextureParameter externalLut = new TextureParameter(), ldrLut = new TextureParameter();
        public FloatParameter ldrLutContribution = new FloatParameter { value = 1f };
        public FloatParameter temperature = new FloatParameter(), tint = new FloatParameter(), hueShift = new FloatParameter(),
            saturation = new FloatParameter(), brightness = new FloatParameter(), postExposure = new FloatParameter(), contrast = new FloatParameter();
        public ColorParameter colorFilter = new ColorParameter { value = Color.white };
        public Vector4Parameter lift = new Vector4Parameter { value = new Vector4(1f, 1f, 1f, 0f) },
            gamma = new Vector4Parameter { value = new Vector4(1f, 1f, 1f, 0f) }, gain = new Vector4Parameter { value = new Vector4(1f, 1f, 1f, 0f) };
        public FloatParameter mixerRedOutRedIn = new FloatParameter { value = 100f }, mixerRedOutGreenIn = new FloatParameter(), mixerRedOutBlueIn = new FloatParameter(),
            mixerGreenOutRedIn = new FloatParameter(), mixerGreenOutGreenIn = new FloatParameter { value = 100f }, mixerGreenOutBlueIn = new FloatParameter(),
            mixerBlueOutRedIn = new FloatParameter(), mixerBlueOutGreenIn = new FloatParameter(), mixerBlueOutBlueIn = new FloatParameter { value = 100f };
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            // Any subclass of T also matches here, and null or destroyed entries are skipped; the
            // library's TryGetSettings accepts only an entry whose type is exactly T.
            outSetting = settings.OfType<T>().FirstOrDefault(s => s);
            return outSetting;
        }
        public bool HasSettings<T>() where T : PostProcessEffectSettings => TryGetSettings<T>(out _);
        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            if (HasSettings<T>()) throw new InvalidOperationException("Effect already exists in the stack");
            var s = CreateInstance<T>();
            s.name = typeof(T).Name;
            settings.Add(s);
            return s;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal;
        public float weight = 1f;
        public float priority;
    }
}

namespace RoR2
{
    using UnityEngine;
    using UnityEngine.Rendering.PostProcessing;

    // Stand-in for the game's RampFog post effect: distance and height fog settings on a profile.
    public sealed class RampFog : PostProcessEffectSettings
    {
        public FloatParameter fogIntensity = new FloatParameter(), fogPower = new FloatParameter { value = 1f },
            fogZero = new FloatParameter(), fogOne = new FloatParameter { value = 1f },
            fogHeightStart = new FloatParameter(), fogHeightEnd = new FloatParameter { value = 100f },
            fogHeightIntensity = new FloatParameter(), skyboxStrength = new FloatParameter();
        public ColorParameter fogColorStart = new ColorParameter(), fogColorMid = new ColorParameter(), fogColorEnd = new ColorParameter();
    }
}
