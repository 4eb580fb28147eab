// Stand-in for UnityEngine.Rendering's enums (the engine): the settings values src passes to renderers, meshes, materials and RenderSettings.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
    public enum ShaderPropertyType { Color, Vector, Float, Range, Texture, Int }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum CullMode { Off, Front, Back }
}
