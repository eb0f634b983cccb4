/*
 * The sprite and overrideSprite setters mark the graphic fully dirty only when the value changes,
 * and every read goes through activeSprite, so texture, drawing rect and layout sizes all follow
 * whichever sprite is showing. With no sprite the white texture is used. Subclasses build the mesh
 * and can get its rect from GetDrawingDimensions.
 */
using UnityEngine;
using UnityEngine.UI;

namespace pure.ui
{
    /// <summary>
    /// Base for graphics that draw a sprite with their own mesh; the override sprite wins over the
    /// sprite, and preferred size is the sprite's pixel size.
    /// </summary>
    public abstract class ImageCore : MaskableGraphic, ILayoutElement, ICanvasRaycastFilter
    {
        [SerializeField] private Sprite _sprite;
        /// <summary>
        /// NonSerialized, so the override is not saved with the object and starts as null.
        /// </summary>
        [System.NonSerialized] private Sprite _overrideSprite;

        public Sprite sprite
        {
            get => _sprite;
            set
            {
                if (_sprite != value)
                {
                    _sprite = value;
                    SetAllDirty();
                }
            }
        }

        public Sprite overrideSprite
        {
            // The getter returns activeSprite, so it falls back to sprite when no override is set;
            // assigning null clears the override.
            get => activeSprite;
            set
            {
                if (_overrideSprite != value)
                {
                    _overrideSprite = value;
                    SetAllDirty();
                }
            }
        }

        protected Sprite activeSprite => _overrideSprite != null ? _overrideSprite : _sprite;

        public override Texture mainTexture => activeSprite != null ? activeSprite.texture : s_WhiteTexture;

        protected Vector4 GetDrawingDimensions(bool shouldPreserveAspect)
        {
            return GraphicTools.GetDrawingDimensions(this, activeSprite, shouldPreserveAspect);
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            // Accepts every location; subclasses can override this to narrow hits.
            return true;
        }

        public void CalculateLayoutInputHorizontal() { }
        public void CalculateLayoutInputVertical() { }
        public float minWidth => 0;
        public virtual float preferredWidth => activeSprite ? activeSprite.rect.width : 0;
        /// <summary>
        /// A flexible size of -1 tells Unity's layout system this element sets none.
        /// </summary>
        public float flexibleWidth => -1;
        public float minHeight => 0;
        public virtual float preferredHeight => activeSprite ? activeSprite.rect.height : 0;
        public float flexibleHeight => -1;
        public int layoutPriority => 0;
    }
}
