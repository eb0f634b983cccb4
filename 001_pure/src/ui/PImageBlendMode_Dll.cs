/*
 * Modifies an IImage's material so that it has configurable blend factors and a render queue.
 * OnEnable caches the image, and until it has done so GetModifiedMaterial returns null. On later
 * calls, the blend values are written to a private material copy. When the sprite changes, the
 * shader is swapped: an alpha-split sprite gets the ETC1 variant with both textures bound, and any
 * other sprite gets the normal shader. Both shaders are serialized but fall back to Shader.Find
 * when unset.
 */
using pure.utils.material;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace pure.ui
{
    [RequireComponent(typeof(IImage))]
    public abstract class PImageBlendMode_Dll : UnityEngine.EventSystems.UIBehaviour, UnityEngine.UI.IMaterialModifier
    {
        public BlendMode src = BlendMode.SrcAlpha;
        public BlendMode dest = BlendMode.OneMinusSrcAlpha;
        /// <summary>
        /// 3000 is Unity's Transparent render queue.
        /// </summary>
        public int renderQueue = 3000;

        IImage _image;
        [SerializeField]
        Shader _default, _etc1;
        /// <summary>
        /// Remembers the last sprite handled, so the shader and textures are reassigned only when
        /// the image's sprite changes.
        /// </summary>
        Sprite _sprite;
        Material _material;

        Shader GetNormal()
        {
            // Unity's bool conversion treats an unassigned or destroyed shader as false, which
            // triggers the lookup.
            if (!_default)
                _default = Shader.Find("Pure/UI/Additive");
            return _default;
        }

        Shader GetETC1()
        {
            if (!_etc1)
                _etc1 = Shader.Find("Pure/UI/AdditiveETC1");
            return _etc1;
        }

        protected override void OnEnable()
        {
            if (_image == null)
                _image = GetComponent<IImage>();
        }

        /// <summary>
        /// Edits a copy of the first baseMaterial, which may be shared by other graphics, and
        /// returns null until OnEnable has found the image.
        /// </summary>
        public Material GetModifiedMaterial(Material baseMaterial)
        {
            if (_image == null)
                return null;

            if (!_material)
                _material = new Material(baseMaterial);
            baseMaterial = _material;

            // The blend factors and queue are rewritten on every call, so inspector edits take
            // effect on the next material rebuild.
            baseMaterial.SetInt(ShaderProperty.Source, (int)src);
            baseMaterial.SetInt(ShaderProperty.Dest, (int)dest);
            baseMaterial.renderQueue = renderQueue;

            Sprite sprite = _image.sprite;
            if (sprite != _sprite)
            {
                _sprite = sprite;
                // A null sprite, or a sprite without an alpha-split texture, falls through to the
                // normal shader.
                if (_sprite && _sprite.associatedAlphaSplitTexture)
                {
                    baseMaterial.shader = GetETC1();
                    baseMaterial.mainTexture = _sprite.texture;
                    baseMaterial.SetTexture(ShaderProperty.AlphaTex, _sprite.associatedAlphaSplitTexture);
                }
                else
                {
                    baseMaterial.shader = GetNormal();
                }
            }
            return baseMaterial;
        }
    }
}
