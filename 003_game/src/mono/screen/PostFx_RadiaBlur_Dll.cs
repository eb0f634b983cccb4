/*
 * Applies a radial blur to the camera image in two shader passes. Pass 0 blurs a downsampled copy
 * around blurCenter by blurFactor. Pass 1 blends that copy with the full image using lerpFactor,
 * nearFactor and sampleCount.
 */
using UnityEngine;

namespace game.mono.screen {
  [RequireComponent(typeof(Camera))]
  public abstract class PostFx_RadiaBlur_Dll : MonoBehaviour {
    /// <summary>
    /// Shader property ids, resolved once into a static instance on first render and shared by
    /// every component.
    /// </summary>
    private class IntProperty {
      public int blurFactor = Shader.PropertyToID("_BlurFactor");
      public int blurCenter = Shader.PropertyToID("_BlurCenter");
      public int blurTex = Shader.PropertyToID("_BlurTex");
      public int lerpFactor = Shader.PropertyToID("_LerpFactor");
      public int nearFactor = Shader.PropertyToID("_NearFactor");
      public int sampleCount = Shader.PropertyToID("_SampleCount");
    }

    public static double prevTime;

    private static IntProperty property;

    private Material _material;
    [Range(0, 0.05f)] public float blurFactor = 0.02f;

    public Vector2 blurCenter = new Vector2(0.5f, 0.5f);
    [Range(0, 5)] public float lerpFactor = 2;

    [Range(0, 0.5f)] public float nearFactor = 0;

    [Range(1, 10)] public int sampleCount = 6;
    public int downSampleFactor = 2;


    protected void OnRenderImage(RenderTexture source, RenderTexture destination) {
      // A lerpFactor near zero turns the effect off, so the frame is copied without creating the
      // material.
      if (lerpFactor <= 0.001f) {
        Graphics.Blit(source, destination);
        return;
      }

      if (property == null)
        property = new IntProperty();

      if (_material == null)
        _material = new Material(Shader.Find("Pure/Screen/RadiaBlur"));

      // Each halving step shrinks both sides; downSampleFactor 2 turns 1920x1080 into 480x270.
      var tempRt = RenderTexture.GetTemporary(source.width >> downSampleFactor, source.height >> downSampleFactor, 0,
        source.format);

      _material.SetFloat(property.blurFactor, blurFactor);
      _material.SetVector(property.blurCenter, blurCenter);
      Graphics.Blit(source, tempRt, _material, 0);

      _material.SetTexture(property.blurTex, tempRt);
      _material.SetFloat(property.lerpFactor, lerpFactor);
      _material.SetFloat(property.nearFactor, nearFactor);
      _material.SetInt(property.sampleCount, sampleCount);
      Graphics.Blit(source, destination, _material, 1);

      RenderTexture.ReleaseTemporary(tempRt);
    }

    protected void OnDestroy() {
      if (_material != null) {
        Destroy(_material);
        _material = null;
      }
    }
  }
}
