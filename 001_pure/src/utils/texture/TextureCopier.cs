/*
 * Helpers that draw a texture into a rectangle of a render target and copy texture regions.
 * GraphicBlit gives a material a matrix that maps the rectangle to clip space and then runs
 * Graphics.Blit. The ClearWithGraphicBlit overloads fill a rectangle by blitting a 2x2
 * solid-colour texture, and GlBlit draws a similar quad with immediate-mode GL. CopyTexture copies
 * on the GPU when the platform supports it and through CPU pixel arrays otherwise. Materials and
 * helper textures are created lazily and kept in static fields.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace pure.utils.texture
{
  /// <summary>
  /// Dispose passes the texture to RenderTexture.ReleaseTemporary, so this is meant for one taken
  /// with GetTemporary. The implicit conversion lets the locker stand in wherever a RenderTexture
  /// is expected.
  /// </summary>
  public struct RrtLocker : System.IDisposable
  {
    private RenderTexture _rrt;

    public RrtLocker(RenderTexture r) { _rrt = r; }

    #region Implementation of IDisposable
    /// <summary>
    /// Unity's bool conversion skips null or destroyed textures.
    /// </summary>
    public void Dispose() { if(_rrt) RenderTexture.ReleaseTemporary(_rrt); }
    #endregion
    public static implicit operator RenderTexture(RrtLocker v) { return (v._rrt); }
  }

  public static class TextureCopier
  {
    private static Material s_bg_mat;
    /// <summary>
    /// Created on first use, and created again if the material has been destroyed.
    /// </summary>
    private static Material graphic_blit_mat
    {
      get
      {
        if(!s_bg_mat) s_bg_mat = new Material(Shader.Find("Screen/TextureBlit"));
        return (s_bg_mat);
      }
    }

    private static Material s_material;

    /// <summary>
    /// 2x2 scratch texture that is refilled with the requested colour on every coloured clear.
    /// </summary>
    private static readonly Texture2D color_tex = new Texture2D(2, 2 , TextureFormat.ARGB32, false) {wrapMode = TextureWrapMode.Clamp};
    private static Texture2D clear_tex;

    /// <summary>
    /// Pixel buffer shared by both clear paths; its four entries match the 2x2 textures.
    /// </summary>
    private static readonly Color[] colors = new Color[4];

    public static void ClearWithGraphicBlit(Rect position, RenderTexture tex)
    {
      // The transparent texture is built once and rebuilt only if it has been destroyed.
      if(!clear_tex)
      {
        clear_tex = new Texture2D(2, 2, TextureFormat.ARGB32, false) {wrapMode = TextureWrapMode.Clamp};
        for(var i = 0; i < colors.Length; i++)
          colors[i] = Color.clear;
        clear_tex.SetPixels(colors);
        clear_tex.Apply();
      }
      GraphicBlit(position, clear_tex, tex);
    }

    public static void ClearWithGraphicBlit(Rect position, RenderTexture tex, Color color)
    {
      // Transparent requests reuse the prebuilt clear texture instead of rewriting color_tex.
      if(color == Color.clear)
      {
        ClearWithGraphicBlit(position, tex);
        return;
      }

      for(var i = 0; i < colors.Length; i++)
        colors[i] = color;
      color_tex.SetPixels(colors);
      // Apply uploads the new pixels so that the blit samples them.
      color_tex.Apply();
      GraphicBlit(position, color_tex, tex);
    }

    private static readonly int ImageMVP = Shader.PropertyToID("_ImageMVP");
    public static void GraphicBlit(Rect position, Texture src, RenderTexture dst, Material fxMaterial = null, int passNr = 0)
    {
      if(!fxMaterial || null == fxMaterial)
        fxMaterial = graphic_blit_mat;
      // Maps the pixel rectangle to clip space [-1,1] by scaling a unit quad by (x1-x0, y1-y0) and
      // offsetting it by (x0, y0). For example, on a 256-wide target, x from 64 to 192 gives x0 =
      // -0.5 and x1 = 0.5.
      float pw = 1f / dst.width;
      float ph = 1f / dst.height;
      float x0 = (position.x * 2 * pw) - 1;
      float x1 = (position.xMax * 2 * pw) - 1;
      float y0 = position.y * 2 * ph - 1;
      float y1 = position.yMax * 2 * ph - 1;
      var projMatrix = Matrix4x4.identity;
      projMatrix.m00 = x1 - x0;
      projMatrix.m03 = x0;
      projMatrix.m11 = y1 - y0;
      projMatrix.m13 = y0;
      projMatrix.m23 = -1;
      projMatrix.m33 = 1;
      // With renderIntoTexture true, GetGPUProjectionMatrix adjusts the matrix to the graphics
      // API's conventions for rendering into textures.
      fxMaterial.SetMatrix(ImageMVP, GL.GetGPUProjectionMatrix(projMatrix, true));
      fxMaterial.SetTexture(material.ShaderProperty.MainTex, src);
      Graphics.Blit(src, dst, fxMaterial, passNr);
    }

    private static Material copyMaterial {
      get {
        if(!s_material)
          s_material = new Material(Shader.Find("Pure/Screen/SimpleCopy"));
        return s_material;
      }
    }

    public static void GlBlit(Rect rc, Texture src, RenderTexture dst, Material fxMaterial = null, int passNr = 0)
    {
      // dst is bound as the render target before the immediate-mode draw.
      Graphics.SetRenderTarget(dst);

      fxMaterial = fxMaterial ?? copyMaterial;
      fxMaterial.SetTexture(material.ShaderProperty.MainTex, src);
      fxMaterial.SetPass(passNr);

      float pw = 1f / dst.width;
      float ph = 1f / dst.height;
      // Converts pixels to the 0–1 space set by GL.LoadOrtho. For example, on a 512x256 target,
      // (128,64,256,128) becomes (0.25,0.25,0.5,0.5).
      rc.x *= pw;
      rc.y *= ph;
      rc.width *= pw;
      rc.height *= ph;

      // Pushing and popping the matrix restores the caller's GL matrices after the quad.
      GL.PushMatrix();
      GL.LoadOrtho();
      GL.Begin(GL.QUADS);
      {
        GL.Color(Color.white);

        // Corners go counter-clockwise from the bottom-left, and the UVs cover the whole source.
        GL.TexCoord(new Vector3(0, 0, 0));
        GL.Vertex3(rc.xMin, rc.yMin, 0.1f);

        GL.TexCoord(new Vector3(1, 0, 0));
        GL.Vertex3(rc.xMax, rc.yMin, 0.1f);

        GL.TexCoord(new Vector3(1, 1, 0));
        GL.Vertex3(rc.xMax, rc.yMax, 0.1f);

        GL.TexCoord(new Vector3(0, 1, 0));
        GL.Vertex3(rc.xMin, rc.yMax, 0.1f);
      }
      GL.End();
      GL.PopMatrix();
    }

    /// <summary>
    /// 拷贝截屏纹理
    /// </summary>
    /// <param name="src">源像素</param>
    /// <param name="srcRect">截屏区域</param>
    /// <param name="dst">目标纹理</param>
    /// <param name="dstRect">目标区域</param>
    public static void CopyTexture(Texture2D src, Rect srcRect, Texture2D dst, Rect dstRect, bool applyImediatorly = false)
    {
      // The CPU path needs both textures to be readable. The GPU path copies mip 0 of element 0 of
      // each texture.
      if(SystemInfo.copyTextureSupport == CopyTextureSupport.None)
      {
        var pixels = src.GetPixels((int)srcRect.x, (int)srcRect.y, (int)srcRect.width, (int)srcRect.height);
        dst.SetPixels((int)dstRect.x, (int)dstRect.y, (int)dstRect.width, (int)dstRect.height, pixels);
      }
      else
      {
        Graphics.CopyTexture(src, 0, 0, (int)srcRect.x, (int)srcRect.y, (int)srcRect.width, (int)srcRect.height, dst, 0, 0, (int)dstRect.x, (int)dstRect.y);
      }

      // Apply uploads dst's CPU-side pixels, which are the pixels the SetPixels path changes.
      if(applyImediatorly)
        dst.Apply();
    }
  }
}
