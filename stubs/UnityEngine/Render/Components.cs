// Stand-in for the Unity engine: MeshFilter, SkinnedMeshRenderer, LineRenderer, Light, Projector, AudioListener, MaterialPropertyBlock, Cubemap, Gradient (data holders)
using System.Collections.Generic;

namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// Returns the shared mesh itself, so edits through it change every user of that mesh,
        /// unlike Unity, where reading mesh first duplicates the shared mesh and returns the copy.
        /// </summary>
        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        internal override Mesh boundsMesh
        {
            get { return sharedMesh; }
        }

        /// <summary>
        /// Copies the shared mesh unchanged into the target, with no bone or blend-shape
        /// deformation, unlike Unity, which bakes the current skinned pose; a null shared mesh
        /// leaves the target cleared.
        /// </summary>
        public void BakeMesh(Mesh mesh)
        {
            mesh.CombineMeshes(sharedMesh == null ? new CombineInstance[0] : new[] { new CombineInstance { mesh = sharedMesh } }, true, false);
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { System.Array.Resize(ref m_Positions, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public int cullingMask { get; set; } = -1;
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
        public int ignoreLayers { get; set; }
        public float aspectRatio { get; set; } = 1f;
        public float orthographicSize { get; set; } = 10f;
        public float nearClipPlane { get; set; } = 0.1f;
        public float farClipPlane { get; set; } = 100f;
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> m_Props = new Dictionary<int, object>();

        public void SetVectorArray(int nameID, Vector4[] values) { m_Props[nameID] = values.Clone(); }
        public void SetVectorArray(int nameID, List<Vector4> values) { m_Props[nameID] = values.ToArray(); }
    }

    public class Cubemap : Texture
    {
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { m_ColorKeys = (GradientColorKey[])value.Clone(); }
        }

        static float Sample<T>(T[] keys, float time, System.Func<T, float> at, System.Func<T, float> val)
        {
            if (keys.Length == 0)
                return 1f;
            if (time <= at(keys[0]))
                return val(keys[0]);
            for (int i = 1; i < keys.Length; i++)
                if (time <= at(keys[i]))
                {
                    float t0 = at(keys[i - 1]), t1 = at(keys[i]);
                    return Mathf.Lerp(val(keys[i - 1]), val(keys[i]), t1 > t0 ? (time - t0) / (t1 - t0) : 1f);
                }
            return val(keys[keys.Length - 1]);
        }

        public Color Evaluate(float time)
        {
            return new Color(Sample(m_ColorKeys, time, k => k.time, k => k.color.r), Sample(m_ColorKeys, time, k => k.time, k => k.color.g),
                Sample(m_ColorKeys, time, k => k.time, k => k.color.b), Sample(m_AlphaKeys, time, k => k.time, k => k.alpha));
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3
    }

    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2
    }

    public enum FogMode
    {
        ExponentialSquared = 3
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        ARGBHalf = 2,
        RHalf = 15
    }
}

namespace UnityEngine.Rendering
{
    using System.Collections.Generic;

    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }

    public enum AmbientMode
    {
        Skybox = 0
    }

    public enum DefaultReflectionMode
    {
        Skybox = 0
    }

    public enum CameraEvent
    {
        AfterForwardOpaque = 4
    }

    public struct SphericalHarmonicsL2
    {
    }

    public enum BuiltinRenderTextureType
    {
        Depth = 3
    }

    public struct RenderTargetIdentifier
    {
        readonly BuiltinRenderTextureType m_Type;
        readonly int m_NameID;
        readonly Texture m_Texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type) { m_Type = type; m_NameID = -1; m_Texture = null; }
        public RenderTargetIdentifier(int nameID) { m_Type = 0; m_NameID = nameID; m_Texture = null; }
        public RenderTargetIdentifier(Texture tex) { m_Type = 0; m_NameID = -1; m_Texture = tex; }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }
        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(nameID); }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
    }

    /// <summary>
    /// Stores only the name of each recorded command and drops its arguments, and
    /// Graphics.ExecuteCommandBuffer here does nothing, unlike Unity, where the buffer holds real
    /// rendering commands that run on the GPU.
    /// </summary>
    public class CommandBuffer
    {
        readonly List<string> m_Commands = new List<string>();

        public void Clear() { m_Commands.Clear(); }
        public void Release() { m_Commands.Clear(); }
        public void SetRenderTarget(RenderTargetIdentifier rt) { m_Commands.Add("SetRenderTarget"); }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { m_Commands.Add("ClearRenderTarget"); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { m_Commands.Add("GetTemporaryRT"); }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { m_Commands.Add("Blit"); }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { m_Commands.Add("SetGlobalTexture"); }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex) { m_Commands.Add("DrawRenderer"); }
    }
}
