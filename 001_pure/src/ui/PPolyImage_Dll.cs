/*
 * Draws a sprite as a rectangle, a regular polygon or a rounded rectangle, with skew, partial
 * fill, outline-only and hole options. Each shape-affecting property marks the vertices dirty only
 * on a real change. Unity UI then calls OnPopulateMesh, which hands mesh building to the
 * ImageFiller class for the current shape, and raycast hits go to the same class. Sprite and hole
 * changes also dirty the material, so material, UpdateMaterial and GetModifiedMaterial choose the
 * shader, alpha-split texture and stencil setup. Layout queries report the sprite's native size
 * scaled by pixelsPerUnit.
 */
using System;
using pure.assetdb;
using pure.refactor;
using UnityEngine.UI;
using UnityEngine;

namespace pure.ui
{
    public abstract class PPolyImage_Dll : MaskableGraphic, IUIElement, IImage, ILayoutElement, ICanvasRaycastFilter, IValueField<float>, IValueField<Color>
    {
        #region Round

        /// <summary>
        /// Number of polygon edges used by the Round shape; more edges give a smoother outline.
        /// </summary>
        [SerializeField, Range(3, 60)] private int _numEdge = 20;

        public int numEdge {
            get => _numEdge;
            set
            {
                // Values below 3 are raised to 3 because fewer edges cannot enclose an area; the
                // only upper bound is the inspector range.
                value = value < 3 ? 3 : value;
                if (value != _numEdge) {
                    _numEdge = value;
                    SetVerticesDirty();
                }
            }
        }

        [SerializeField, Range(0, 360)] private float _startAngle = 0;

        public float startAngle
        {
            get => _startAngle;
            set
            {
                // Kept in degrees here and converted to radians only when handed to the round
                // filler.
                value = Mathf.Clamp(value, 0, 360);
                if (!value.Equals(_startAngle))
                {
                    _startAngle = value;
                    SetVerticesDirty();
                }
            }
        }

        /// <summary>
        /// Band width used when fillCenter is off, and by the Round hit test.
        /// </summary>
        [SerializeField, Range(.1f, 100)] private float _thickness = 10;

        public float thickness {
            get => _thickness;
            set
            {
                if (!(value).Equals(_thickness))
                {
                    _thickness = value;
                    SetVerticesDirty();
                }
            }
        }

        #endregion

        #region RectRound

        [SerializeField] private ImageShape _shape;
        [SerializeField] private bool _keepAspect = true;
        [SerializeField] private bool _fillCenter = true;
        [SerializeField] private bool _clockWise = true;

        /// <summary>
        /// Corner radii for the RoundRect shape, passed straight to its filler.
        /// </summary>
        [SerializeField] private Vector2 _ellipse = Vector2.zero;

        public ImageShape shape {
            get => _shape;
            set
            {
                if (_shape != value)
                {
                    _shape = value;
                    SetVerticesDirty();
                }
            }
        }

        public bool keepAspect {
            get => _keepAspect;
            set
            {
                if (_keepAspect != value)
                {
                    _keepAspect = value;
                    SetVerticesDirty();
                }
            }
        }

        public bool fillCenter {
            get => _fillCenter;
            set
            {
                if (_fillCenter != value)
                {
                    _fillCenter = value;
                    SetVerticesDirty();
                }
            }
        }

        public bool clockWise {
            get => _clockWise;
            set
            {
                if (_clockWise != value)
                {
                    _clockWise = value;
                    SetVerticesDirty();
                }
            }
        }

        public Vector2 ellipse {
            get => _ellipse;
            set
            {
                if (_ellipse != value)
                {
                    _ellipse = value;
                    SetVerticesDirty();
                }
            }
        }

        #endregion

        [SerializeField, Range(0, 1)] private float _fillAmount = 1;
        [SerializeField] private Vector2 _skew = Vector2.zero;

        [SerializeField] private Sprite _sprite;

        public Sprite sprite {
            get => _sprite;
            set
            {
                if (_sprite != value)
                {
                    _sprite = value;
                    // The material must be re-evaluated as well, since a sprite with an
                    // alpha-split texture needs the ETC1 material.
                    SetMaterialDirty();
                    SetVerticesDirty();
                }
            }
        }

        public Sprite overrideSprite { get; set; }

        /// <summary>
        /// Per-edge share of the fill, cached by the Round branch of OnPopulateMesh as fillAmount
        /// divided by numEdge.
        /// </summary>
        private float _fillSegment = 0;

        public float fillAmount {
            get => _fillAmount;
            set
            {
                value = Mathf.Clamp01(value);
                // Change detection compares the new value with the stored fill amount. Setting
                // the same value again is ignored, while a different value is stored.
                if (!value.Equals(_fillAmount))
                {
                    _fillAmount = value;
                    SetVerticesDirty();
                }
            }
        }

        // skew
        public Vector2 skew {
            get => _skew;
            set
            {
                if (_skew != value)
                {
                    _skew = value;
                    SetVerticesDirty();
                }
            }
        }

        // Hole
        [SerializeField] private bool _hole;

        public bool hole {
            get => _hole;
            set
            {
                if (_hole != value)
                {
                    _hole = value;
                    // Only the material is dirtied, because the hole option changes the stencil
                    // setup, not the geometry.
                    SetMaterialDirty();
                }
            }
        }

        #region Image

        public override Material material {
            get
            {
                // An explicitly assigned material wins. Otherwise a sprite with a separate alpha
                // texture gets the ETC1 material so alpha is read from that second texture, and
                // everything else gets the default UI material.
                if (m_Material)
                    return m_Material;
                return _sprite && _sprite.associatedAlphaSplitTexture != null
                    ? UnityEngine.UI.Image.defaultETC1GraphicMaterial
                    : defaultMaterial;
            }
            set { base.material = value; }
        }

        public override Texture mainTexture {
            get
            {
                // With no sprite the white texture is bound, though OnPopulateMesh emits no
                // geometry in that case.
                if (_sprite == null)
                    return s_WhiteTexture;
                return _sprite.texture;
            }
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            // Without a sprite the mesh is emptied, so the graphic draws nothing rather than a
            // blank quad.
            if (!_sprite)
            {
                toFill.Clear();
                return;
            }

            switch (shape)
            {
                case ImageShape.Rect:
                    // With fillCenter off the thickness overload is used, giving an outline band
                    // of that width instead of a solid shape.
                    if (_fillCenter)
                    {
                        ImageFiller_Rect.Fill(this, _sprite, toFill, _keepAspect, _skew);
                    }
                    else
                    {
                        ImageFiller_Rect.Fill(this, _sprite, toFill, _keepAspect, _skew, _thickness);
                    }

                    break;
                case ImageShape.Round:
                    _fillSegment = _fillAmount / _numEdge;
                    if (_fillCenter)
                    {
                        ImageFiller_Round.Fill(this, _sprite, toFill,
                            _startAngle * Mathf.Deg2Rad, _numEdge, _fillAmount, _skew, _clockWise);
                    }
                    else
                    {
                        ImageFiller_Round.Fill(this, _sprite, toFill,
                            _startAngle * Mathf.Deg2Rad, _numEdge, _thickness, _fillAmount, _skew, clockWise);
                    }

                    break;
                case ImageShape.RoundRect:
                    ImageFiller_RoundRect.Fill(this, _sprite, toFill, _ellipse, _skew, _keepAspect);
                    break;
                // Any ImageShape value not handled above throws, so each new shape needs a case
                // here and one in IsRaycastLocationValid.
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Lets clicks pass through areas outside the drawn shape. The screen point is turned into
        /// local rect coordinates, and the filler for the current shape decides whether it hits. No
        /// sprite, a failed conversion or an unknown shape never hits.
        /// </summary>
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (_sprite == null)
                return false;

            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, sp, eventCamera, out var p))
                return false;

            switch (shape)
            {
                case ImageShape.Rect:
                    return ImageFiller_Rect.HitTest(p, this, _sprite);
                case ImageShape.Round:
                    return ImageFiller_Round.HitTest(p, this, _sprite, _thickness, _fillCenter);
                case ImageShape.RoundRect:
                    return ImageFiller_RoundRect.HitTest(p, this, _sprite);
            }

            return false;
        }

        /// <summary>
        /// Public float value binding drives fillAmount, so bound values get its 0 to 1 clamp.
        /// </summary>
        public void SetValue(float val)
        {
            fillAmount = val;
        }

        void IValueField<Color>.SetValue(Color val)
        {
            color = val;
        }

        Color IValueField<Color>.GetValue()
        {
            return color;
        }

        public float GetValue()
        {
            return _fillAmount;
        }

        /// <summary>
        /// Left empty because the preferred sizes are computed on request from the sprite.
        /// </summary>
        public void CalculateLayoutInputHorizontal()
        {
        }

        public void CalculateLayoutInputVertical()
        {
        }

        /// <summary>
        /// Ratio of sprite pixels per unit to the canvas reference, each defaulting to 100. A 200
        /// ppu sprite on a 100 ppu canvas gives 2, which halves the preferred sizes.
        /// </summary>
        public float pixelsPerUnit
        {
            get
            {
                float spritePixelsPerUnit = 100f;
                if (_sprite)
                    spritePixelsPerUnit = _sprite.pixelsPerUnit;
                float referencePixelsPerUnit = 100f;
                if (this.canvas)
                    referencePixelsPerUnit = this.canvas.referencePixelsPerUnit;
                return spritePixelsPerUnit / referencePixelsPerUnit;
            }
        }

        /// <summary>
        /// Keeps the canvas renderer's alpha texture in step with the sprite. It is cleared when
        /// there is no sprite, set when the sprite carries an alpha-split texture, and otherwise
        /// left as it is.
        /// </summary>
        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();
            if (!sprite)
            {
                this.canvasRenderer.SetAlphaTexture(null);
            }
            else
            {
                Texture2D associatedAlphaSplitTexture = sprite.associatedAlphaSplitTexture;
                if (!associatedAlphaSplitTexture)
                    return;
                this.canvasRenderer.SetAlphaTexture(associatedAlphaSplitTexture);
            }
        }

        public override UnityEngine.Material GetModifiedMaterial(UnityEngine.Material baseMaterial)
        {
            if (!_hole)
                return base.GetModifiedMaterial(baseMaterial);
            return get_holematerial(baseMaterial);
        }

        /// <summary>
        /// Builds the stencil material for hole mode. The stencil depth is recomputed only when
        /// flagged, and stays 0 for non-maskable graphics.
        /// </summary>
        Material get_holematerial(Material baseMaterial)
        {
            var newMaterial = baseMaterial;
            UnityEngine.UI.Mask component;
            if (this.m_ShouldRecalculateStencil)
            {
                var rootCanvas = UnityEngine.UI.MaskUtilities.FindRootSortOverrideCanvas(this.transform);
                this.m_StencilValue = this.maskable
                    ? UnityEngine.UI.MaskUtilities.GetStencilDepth(this.transform, rootCanvas)
                    : 0;
                this.m_ShouldRecalculateStencil = false;
            }

            component = this.GetComponent<UnityEngine.UI.Mask>();
            // Applies only when the graphic is nested inside at least one mask and no active Mask
            // sits on this object. The reference and read mask are (1 << depth) - 1, for example 3
            // at depth 2. The NotEqual test draws only where the stencil differs from that value,
            // which is outside the enclosing masks' area, and Keep leaves the stencil unchanged.
            if (this.m_StencilValue > 0 && (component == null || !component.IsActive()))
            {
                UnityEngine.Material stencilMaterial = UnityEngine.UI.StencilMaterial.Add(
                    newMaterial, (1 << this.m_StencilValue) - 1,
                    UnityEngine.Rendering.StencilOp.Keep,
                    UnityEngine.Rendering.CompareFunction.NotEqual,
                    UnityEngine.Rendering.ColorWriteMask.All,
                    (1 << this.m_StencilValue) - 1, 0);
                // The previous stencil material is released before the new one is kept, balancing
                // StencilMaterial's reference counts.
                UnityEngine.UI.StencilMaterial.Remove(this.m_MaskMaterial);
                this.m_MaskMaterial = stencilMaterial;
                newMaterial = this.m_MaskMaterial;
            }

            return newMaterial;
        }

        public float minWidth => 0;

        public float preferredWidth
        {
            get
            {
                if (!_sprite)
                    return 0.0f;
                return _sprite.rect.size.x / this.pixelsPerUnit;
            }
        }

        /// <summary>
        /// A value of -1 tells Unity's layout system that this element takes no flexible space.
        /// </summary>
        public float flexibleWidth => -1f;

        public float minHeight => 0;

        public float preferredHeight
        {
            get
            {
                if (!_sprite)
                    return 0.0f;
                return _sprite.rect.size.y / this.pixelsPerUnit;
            }
        }

        public float flexibleHeight => -1f;

        public int layoutPriority => 0;

        #endregion
        
        string IUIElement.name => base.name;

        Transform IUIElement.transform => base.transform;

        bool IImage.enabled
        {
            get => enabled;
            set => enabled = value;
        }
    }
}
