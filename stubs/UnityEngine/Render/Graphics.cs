// Stand-in for the Unity engine: Graphics and GL (no drawing; CopyTexture copies Texture2D pixels)
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
        }

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties, Rendering.ShadowCastingMode castShadows)
        {
        }

        public static void ExecuteCommandBuffer(Rendering.CommandBuffer buffer)
        {
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
        }

        /// <summary>
        /// Copies only between two Texture2D objects, ignoring element and mip, and any other pair
        /// is left unchanged, unlike Unity, which copies any compatible textures on the GPU.
        /// </summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight, Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            if (src is Texture2D s && dst is Texture2D d)
                d.SetPixels(dstX, dstY, srcWidth, srcHeight, s.GetPixels(srcX, srcY, srcWidth, srcHeight));
        }
    }

    public static class GL
    {
        public const int QUADS = 7;

        public static bool invertCulling { get; set; }

        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture)
        {
            return proj;
        }

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void TexCoord(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
    }
}
