// Stand-in for UnityEngine's Camera, Light and RenderSettings (the engine): settings held; Render draws nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit, Forward, DeferredLighting, DeferredShading }
    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }

    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();
        public Camera() { all.Add(this); }
        internal override void DestroyComponent(bool wasActive) { all.Remove(this); base.DestroyComponent(wasActive); }

        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreCull, onPreRender, onPostRender;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public bool allowHDR { get; set; } = true;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        /// <summary>
        /// UsePlayerSettings always resolves to Forward in this stub, whereas Unity takes the path
        /// from the project's graphics settings.
        /// </summary>
        public RenderingPath actualRenderingPath => renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath;
        public RenderTexture targetTexture { get; set; }

        // Enabled cameras on active objects, lowest depth first.
        public static Camera[] allCameras => all.Where(c => c && c.isActiveAndEnabled).OrderBy(c => c.depth).ToArray();
        // The first enabled camera tagged "MainCamera".
        public static Camera main => allCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));

        // Draws nothing; the callbacks of a render are raised as the engine would.
        public void Render()
        {
            onPreCull?.Invoke(this);
            onPreRender?.Invoke(this);
            onPostRender?.Invoke(this);
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        static RenderSettings() { Defaults(); }
        static void Defaults()
        {
            sun = null; skybox = null; fog = false; ambientIntensity = 1f; ambientMode = AmbientMode.Skybox;
            ambientSkyColor = new Color(0.212f, 0.227f, 0.259f); ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f); ambientGroundColor = new Color(0.047f, 0.043f, 0.035f);
        }
        public static Light sun { get; set; }
        public static Material skybox { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; }
        public static bool fog { get; set; }
    }

    // Environment lighting is not computed here; an update has nothing to refresh.
    public static class DynamicGI
    {
        public static void UpdateEnvironment() { }
    }
}
