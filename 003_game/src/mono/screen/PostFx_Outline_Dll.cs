/*
 * Draws a soft outline around one target GameObject as a screen effect. StartRender records a
 * command buffer that clears _rt and draws the target's renderers with a flat colour material.
 * OnRenderImage runs that buffer every frame, blurs _rt with alternating vertical and horizontal
 * passes, combines the blur with the sharp silhouette and composites the result over the camera
 * image at outlineStrength. StopRender clears the buffer and disables the component, and it acts
 * only when given the current target. _target, _cmd and _rt are shared between these calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace game.mono.screen {
  public abstract class PostFx_Outline_Dll : PostFxBase {
    private static int s_outline_color = Shader.PropertyToID("_OutlineColor");
    private static int s_offset = Shader.PropertyToID("_Offsets");
    private static int s_blurTex = Shader.PropertyToID("_BlurTex");
    private static int s_strength = Shader.PropertyToID("_OutlineStrength");

    public Color outlineColor = Color.white;
    public Shader outlineShader;

    [Range(0, 10)] public float outlineStrength = 0.5f;
    public float sampleScale = 1;
    public int downSample;
    public int iteration;

    private RenderTexture _rt;

    //outline command
    private CommandBuffer _cmd;
    private Material _outlineMaterial;
    private GameObject _target;

    protected override void OnEnable() {
      // Material and command buffer exist before the base OnEnable runs; _rt is replaced on every
      // enable.
      ensure_enviorment();
      make_texture();
      base.OnEnable();
    }


    private void ensure_enviorment() {
      if (!shader)
        shader = Shader.Find("Pure/Screen/OutLinePostEffect");
      if (!outlineShader)
        outlineShader = Shader.Find("Pure/Bake/ColorOnly");

      if (!_outlineMaterial)
        _outlineMaterial = GenerateMaterial(outlineShader);

      if (_cmd == null)
        _cmd = new CommandBuffer();
    }

    private void make_texture() {
      if (_rt)
        RenderTexture.ReleaseTemporary(_rt);

      // Sized from the screen at creation and shifted by downSample, e.g. 1920x1080 with
      // downSample 1 gives 960x540; 0 keeps full size.
      _rt = RenderTexture.GetTemporary(Screen.width >> downSample, Screen.height >> downSample);
    }


    public void StartRender(GameObject obj, IEnumerable<OutlineIdentifier> identifier) {
      // Null or already-targeted objects return early, so repeated calls do not re-record the
      // buffer.
      if (!obj || obj == _target)
        return;

      _target = obj;
      ensure_enviorment();
      if (!_outlineMaterial || _cmd == null)
        return;

      // OnRenderImage only runs while the component is enabled. Enabling comes before the
      // command is recorded, because OnEnable replaces _rt.
      enabled = true;
      if (!_rt)
        make_texture();

      var camera = GetComponent<Camera>();
      // Makes the camera render a depth texture, which the buffer then reads through
      // BuiltinRenderTextureType.Depth.
      camera.depthTextureMode |= DepthTextureMode.Depth;

      _cmd.Clear();
      _cmd.SetRenderTarget(_rt);
      _cmd.ClearRenderTarget(true, true, Color.clear);

      //copy depth texture
      var tempTexId = Shader.PropertyToID("__decp");
      _cmd.GetTemporaryRT(tempTexId, -1, -1, 16, FilterMode.Bilinear, RenderTextureFormat.RHalf);
      _cmd.Blit(BuiltinRenderTextureType.Depth, tempTexId);

      _cmd.SetGlobalTexture("__decp", BuiltinRenderTextureType.Depth);

      // Every identifier draws submesh indices 0 up to submesh - 1 with the flat outline material.
      foreach (var id in identifier) {
        for (var i = 0; i < id.submesh; i++)
          _cmd.DrawRenderer(id.renderer, _outlineMaterial, i);
      }
    }

    public void StopRender(GameObject o) {
      // Only the current target can stop the effect; other objects are ignored.
      if (_target != o)
        return;

      _target = null;
      _cmd?.Clear();
      enabled = false;
    }

    void clearup() {
      if (_rt) {
        RenderTexture.ReleaseTemporary(_rt);
        _rt = null;
      }

      if (_outlineMaterial) {
        DestroyImmediate(_outlineMaterial);
        _outlineMaterial = null;
      }

      if (_cmd != null) {
        _cmd.Release();
        _cmd = null;
      }
    }


    protected override void OnDestroy() {
      base.OnDestroy();
      clearup();
    }

    protected void OnRenderImage(RenderTexture source, RenderTexture destination) {
      // With no target or no materials the frame passes through unchanged.
      if (!_target || !_outlineMaterial || !material || _cmd == null) {
        Graphics.Blit(source, destination);
        return;
      }

      _outlineMaterial.SetColor(s_outline_color, outlineColor);

      // Running the recorded buffer here fills _rt with this frame's silhouette before the blur
      // reads it.
      Graphics.ExecuteCommandBuffer(_cmd);

      var tempRT = RenderTexture.GetTemporary(source.width >> downSample, source.height >> downSample);
      var tempRT2 = RenderTexture.GetTemporary(source.width >> downSample, source.height >> downSample);

      // Pass 0 runs once vertically and once horizontally, then twice more per iteration;
      // iteration 2 gives 6 blits in all, and the result always ends in tempRT2.
      material.SetVector(s_offset, new Vector4(0, sampleScale, 0, 0));
      Graphics.Blit(_rt, tempRT, material, 0);
      material.SetVector(s_offset, new Vector4(sampleScale, 0, 0, 0));
      Graphics.Blit(tempRT, tempRT2, material, 0);
      for (var i = 0; i < iteration; i++) {
        material.SetVector(s_offset, new Vector4(0, sampleScale, 0, 0));
        Graphics.Blit(tempRT2, tempRT, material, 0);
        material.SetVector(s_offset, new Vector4(sampleScale, 0, 0, 0));
        Graphics.Blit(tempRT, tempRT2, material, 0);
      }

      material.SetTexture(s_blurTex, tempRT2);
      // Pass 1 reads the sharp silhouette against the blurred copy; its output in tempRT becomes
      // _BlurTex for the final composite in pass 2.
      Graphics.Blit(_rt, tempRT, material, 1);
      material.SetTexture(s_blurTex, tempRT);

      material.SetFloat(s_strength, outlineStrength);
      Graphics.Blit(source, destination, material, 2);


      // The per-frame temporaries are released every frame; only _rt lives between frames.
      RenderTexture.ReleaseTemporary(tempRT);
      RenderTexture.ReleaseTemporary(tempRT2);
    }
  }
}
