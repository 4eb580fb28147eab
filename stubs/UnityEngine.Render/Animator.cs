// Stand-in for UnityEngine's Animator, its controller and AnimationClip (the engine): layers, states, parameters and speed held; playing a state records it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public class AnimatorControllerParameter
    {
        public string name = "";
        public float defaultFloat;
        public bool defaultBool;
        public int nameHash => Animator.StringToHash(name);
    }

    public class Motion : Object { }

    public class AnimationClip : Motion
    {
        public float length { get; set; } = 1f;
        // Curves are not kept, so sampling moves nothing.
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class RuntimeAnimatorController : Object
    {
        // A layer: its name and the names of its states. The game side (or a test) fills these in place of the controller asset.
        public class Layer { public string name = ""; public float defaultWeight; public List<string> states = new List<string>(); }
        public List<Layer> layers = new List<Layer>();
        public List<AnimatorControllerParameter> parameterList = new List<AnimatorControllerParameter>();
        public List<AnimationClip> clips = new List<AnimationClip>();
        public AnimationClip[] animationClips => clips.ToArray();
    }

    public struct AnimatorStateInfo
    {
        internal int stateHash;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public int fullPathHash { get; internal set; }
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == stateHash || h == fullPathHash; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class Animator : Behaviour
    {
        // The state playing on a layer: its name, and how far it got (in seconds of clip time) as of `since`.
        [System.Serializable] class Playing { public string state; public float played, since; }

        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly Dictionary<int, Playing> playing = new Dictionary<int, Playing>();
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        float speedValue = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }

        // A stable 32-bit hash of a name (FNV-1a).
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        List<RuntimeAnimatorController.Layer> Layers => runtimeAnimatorController ? runtimeAnimatorController.layers : new List<RuntimeAnimatorController.Layer>();

        public AnimatorControllerParameter[] parameters => runtimeAnimatorController ? runtimeAnimatorController.parameterList.ToArray() : new AnimatorControllerParameter[0];
        public int layerCount => Layers.Count;
        public int GetLayerIndex(string layerName) => Layers.FindIndex(l => l.name == layerName);
        public string GetLayerName(int layerIndex) => layerIndex >= 0 && layerIndex < layerCount ? Layers[layerIndex].name : null;
        public float GetLayerWeight(int layerIndex) => weights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : layerIndex < layerCount ? Layers[layerIndex].defaultWeight : 0f;

        public bool HasState(int layerIndex, int stateID)
        {
            if (layerIndex < 0 || layerIndex >= layerCount) return false;
            var layer = Layers[layerIndex];
            return layer.states.Any(s => StringToHash(s) == stateID || StringToHash(layer.name + "." + s) == stateID);
        }

        // Speed changes fold the clip time played so far, so the time keeps counting at the new rate.
        public float speed
        {
            get => speedValue;
            set { foreach (var p in playing.Values) Fold(p); speedValue = value; }
        }
        void Fold(Playing p) { p.played += (Time.time - p.since) * speedValue; p.since = Time.time; }

        // Parameters: held by name hash; a name the controller lacks is ignored, as Unity only warns.
        AnimatorControllerParameter Param(int id) => runtimeAnimatorController ? runtimeAnimatorController.parameterList.FirstOrDefault(p => p.nameHash == id) : null;
        void Set(int id, object value) { if (Param(id) != null) values[id] = value; }
        T Get<T>(int id, T fallback) => values.TryGetValue(id, out var v) && v is T t ? t : fallback;
        public void SetBool(string name, bool value) => Set(StringToHash(name), value);
        public void SetBool(int id, bool value) => Set(id, value);
        public bool GetBool(int id) => Get(id, Param(id)?.defaultBool ?? false);
        public void SetFloat(string name, float value) => Set(StringToHash(name), value);
        public float GetFloat(int id) => Get(id, Param(id)?.defaultFloat ?? 0f);

        // Playing a state records it on its layer from the given point; a fade reaches the state at once.
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            if (layer < 0) layer = 0;
            var p = new Playing { state = stateName, since = Time.time };
            p.played = Mathf.Max(0f, normalizedTime) * LengthOf(stateName);
            playing[layer] = p;
        }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            Play(stateName, layer);
            playing[layer < 0 ? 0 : layer].played = fixedTimeOffset;
        }

        AnimationClip ClipOf(string state) => runtimeAnimatorController ? runtimeAnimatorController.clips.FirstOrDefault(c => c && c.name == state) : null;
        float LengthOf(string state) { var c = ClipOf(state); return c ? c.length : 1f; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var info = new AnimatorStateInfo { speed = speedValue, length = 1f };
            if (!playing.TryGetValue(layerIndex, out var p)) return info;
            Fold(p);
            float length = LengthOf(p.state);
            info.stateHash = StringToHash(p.state);
            info.fullPathHash = StringToHash(GetLayerName(layerIndex) + "." + p.state);
            info.length = length;
            info.normalizedTime = length > 0f ? p.played / length : 0f;
            return info;
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clip = playing.TryGetValue(layerIndex, out var p) ? ClipOf(p.state) : null;
            return clip ? new[] { new AnimatorClipInfo { clip = clip, weight = 1f } } : new AnimatorClipInfo[0];
        }
    }
}
