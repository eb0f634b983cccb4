/*
 * Draws a batch of ImageTag entries as one mesh, and every entry must share one texture. Add
 * accepts a tag only if its sprite's texture matches the first sprite taken in, and OnPopulateMesh
 * lets each tag write its own vertices. Guard wraps a rebuild: it empties the batch when created
 * and marks everything dirty when disposed.
 */
using System;
using System.Collections.Generic;
using pure.ui;
using UnityEngine;
using UnityEngine.UI;

namespace game.ui {
  public abstract class PSpriteGraphic_Dll : MaskableGraphic, IUIElement {
    public override Texture mainTexture {
      get {
        // Falls back to the shared white texture while no sprite has been taken in.
        if (_sprite == null) {
          return s_WhiteTexture;
        }

        return _sprite.texture;
      }
    }

    public override Material material {
      get {
        if (m_Material) {
          return m_Material;
        }

        // A sprite with a separate alpha texture gets the ETC1 material, unless a material was set
        // explicitly.
        if (_sprite && _sprite.associatedAlphaSplitTexture != null) {
          return Image.defaultETC1GraphicMaterial;
        }

        return defaultMaterial;
      }
      set => base.material = value;
    }


    protected override void UpdateMaterial() {
      base.UpdateMaterial();

      // Clearing the alpha texture keeps a previous sprite's alpha from staying on the renderer.
      if (!_sprite) {
        canvasRenderer.SetAlphaTexture(null);
        return;
      }

      var texture = _sprite.associatedAlphaSplitTexture;
      if (!texture) {
        return;
      }

      canvasRenderer.SetAlphaTexture(texture);
    }

    [NonSerialized] private Sprite _sprite;

    internal struct Guard : IDisposable {
      PSpriteGraphic_Dll _spr;

      public Guard(PSpriteGraphic_Dll s) {
        if (s) {
          s._tags.Clear();
          s._sprite = null;
        }

        _spr = s;
      }

      public void Dispose() {
        if (_spr) {
          _spr.SetAllDirty();
        }
      }
    }

    readonly List<ImageTag> _tags = new List<ImageTag>();

    internal void Add(ImageTag img) {
      var sprite = img.GetSprite();
      // Tags without a sprite or texture are dropped silently.
      if (!sprite || !sprite.texture) {
        return;
      }

      if (_sprite) {
        // Tags whose texture differs from the batch's are ignored, since the mesh is drawn with
        // the single mainTexture.
        if (_sprite.texture != sprite.texture) {
          return;
        }
      }
      else {
        _sprite = sprite;
      }

      _tags.Add(img);
    }

    protected override void OnPopulateMesh(VertexHelper vh) {
      vh.Clear();
      foreach (var img in _tags) {
        img.Fill(vh);
      }
    }

    protected override void OnEnable() {
      base.OnEnable();
    }

    protected override void OnDisable() {
      // Disabling forgets the batch; tags have to be added again afterwards.
      _sprite = null;
      _tags.Clear();
      base.OnDisable();
    }

    string IUIElement.name => name;

    Transform IUIElement.transform => transform;
  }
}
