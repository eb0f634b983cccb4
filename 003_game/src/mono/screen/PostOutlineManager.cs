/*
 * Outlines a target by attaching a command buffer to the camera at AfterForwardOpaque. The buffer
 * redraws the target's renderers with a material set to outlineColor and outlineWidth. Renderers
 * count only if every one of their shared materials has the OUTLINE_ON keyword enabled.
 * StartRender rebuilds the buffer for a new target. StopRender clears the buffer and disables the
 * component, and it acts only for the current target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace game.mono.screen {
  public class PostOutlineManager : PostFxBase {
    public Color outlineColor = Color.white;
    private static int s_color = Shader.PropertyToID("_OutlineColor");
    private static int s_width = Shader.PropertyToID("_OutlineWidth");

    private static PostOutlineManager s_instance;

    public Shader outlineShader;
    public float outlineWidth = 0;

    //outline command
    private CommandBuffer _outlineCommand;
    private Material _outlineMaterial;
    private GameObject _target;
    private Camera _camera;

    private void ensure_enviorment() {
      if (!outlineShader)
        outlineShader = Shader.Find("Pure/Skinnable/SimpleOutline");

      if (!_outlineMaterial)
        _outlineMaterial = GenerateMaterial(outlineShader);

      // The camera is looked up again on each setup; make_command relies on it being on this
      // GameObject.
      _camera = GetComponent<Camera>();
    }

    void make_material() {
      _outlineMaterial.SetColor(s_color, outlineColor);
      _outlineMaterial.SetFloat(s_width, outlineWidth);
    }

    public void StartRender(GameObject obj, IEnumerable<OutlineIdentifier> identifier) {
      if (!obj || obj == _target)
        return;

      _target = obj;

      ensure_enviorment();
      make_material();
      make_command(identifier);
    }

    public void StopRender(GameObject o) {
      if (_target != o)
        return;

      _target = null;

      _outlineCommand?.Clear();
      enabled = false;
    }

    void clear_commands() {
      if (_outlineCommand != null) {
        _outlineCommand.Release();
        _outlineCommand = null;
      }
    }


    void clearup() {
      clear_commands();

      if (_outlineMaterial) {
        DestroyImmediate(_outlineMaterial);
        _outlineMaterial = null;
      }

      if (_outlineCommand != null) {
        _outlineCommand.Release();
        _outlineCommand = null;
      }
    }

    protected override void OnDestroy() {
      base.OnDestroy();
      clearup();
    }

    /// <summary>
    /// One missing material or one without OUTLINE_ON excludes the whole renderer; a renderer with
    /// no materials passes.
    /// </summary>
    private static bool is_support(Renderer r) {
      if (!r)
        return false;
      foreach (var m in r.sharedMaterials) {
        if (!m || !m.IsKeywordEnabled("OUTLINE_ON"))
          return false;
      }

      return true;
    }

    void make_command(IEnumerable<OutlineIdentifier> identifier) {
      if (_outlineCommand == null)
        _outlineCommand = new CommandBuffer();

      make_material();
      _outlineCommand.Clear();

      // Support is checked for each submesh index, and unsupported renderers draw nothing.
      foreach (var id in identifier) {
        for (var i = 0; i < id.submesh; i++) {
          if (is_support(id.renderer))
            _outlineCommand.DrawRenderer(id.renderer, _outlineMaterial, i);
        }
      }

      // Removing before adding keeps the buffer attached to the camera only once, even across
      // repeated StartRender calls.
      _camera.RemoveCommandBuffer(CameraEvent.AfterForwardOpaque, _outlineCommand);
      _camera.AddCommandBuffer(CameraEvent.AfterForwardOpaque, _outlineCommand);
    }
  }
}
