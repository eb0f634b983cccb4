/*
 * Takes one snapshot of the main camera's view into a temporary render texture and shows it in
 * image through a private copy of material. If there is no main camera, the background image is
 * shown instead. The hidden snapshot camera is created once, kept disabled so it renders only on
 * an explicit Render call, and kept across scene loads. Disabling releases the texture; destroying
 * frees the texture, material and camera.
 */
using game.manager;
using JetBrains.Annotations;
using pure.utils.material;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace game.ui
{
    public abstract class SceneSnap_Dll : UIBehaviour
    {
        [PublicAPI]
        public Image image;

        [PublicAPI]
        public Image backgroud;

        /// <summary>
        /// Template copied once into _material; the asset itself is never changed here.
        /// </summary>
        [PublicAPI]
        public Material material;

        private Material _material;
        private RenderTexture _renderTexture;
        /// <summary>
        /// Size and HDR of the current texture, compared to skip reallocating when nothing changed.
        /// </summary>
        private RTCache _rtex;
        private Camera _camera;
        private Camera _source;

        /// <summary>
        /// Renders once per enable; the snapshot is not refreshed afterwards. copy_camera must
        /// precede make_texture because the HDR choice reads allowHDR copied from the main camera.
        /// </summary>
        protected override void OnEnable()
        {
            _source = SceneCenter.mainCamera;
            if (!_source)
            {
                backgroud.enabled = true;
                image.enabled = false;
                return;
            }

            backgroud.enabled = false;
            image.enabled = true;
            make_camera();
            copy_camera();
            make_texture();

            // Assigned here too because make_texture can return early without setting it.
            _camera.targetTexture = _renderTexture;
            _camera.Render();
            image.SetAllDirty();
            
        }

        private void make_camera()
        {
            if (_camera) return;
            // A disabled camera renders only when Render is called on it.
            var go = new GameObject {name = "__SNAP_TEXUTE___"};
            _camera = go.AddComponent<Camera>();
            _camera.enabled = false;
            go.hideFlags = HideFlags.DontSave;
            // Survives scene loads; only OnDestroy removes it.
            go.transform.SetParent(GameObjectUtils.longLiveObject.transform, false);
            DontDestroyOnLoad(go);
        }

        private void copy_camera()
        {
            _camera.CopyFrom(_source);
            _camera.cullingMask = _source.cullingMask;
            // Opaque black fills whatever the copied view leaves empty.
            _camera.clearFlags = CameraClearFlags.SolidColor;
            _camera.backgroundColor = new Color(0, 0, 0, 1);
            _camera.transform.SetPositionAndRotation(_source.transform.position, _source.transform.rotation);
        }

        private void make_texture()
        {
            if (!_camera) return;
            var rect = image.rectTransform.rect;
            // A new texture is made only if size or HDR changed or the previous texture was
            // released.
            var rt = new RTCache(rect.size, _camera.allowHDR);
            if (rt == _rtex && _renderTexture) return;
            _rtex = rt;

            release_texture();
            RenderTextureFormat format = _rtex.hdr ? RenderTextureFormat.ARGBHalf : RenderTextureFormat.ARGB32;

            // No depth buffer, 4x antialiasing, ARGBHalf when HDR is on.
            _renderTexture = RenderTexture.GetTemporary(_rtex.w, _rtex.h, 0, format, RenderTextureReadWrite.Default, 4, RenderTextureMemoryless.None);
            _renderTexture.name = "__RT_SPACE_RENDER_TEXTURE__";
            _camera.targetTexture = _renderTexture;
            // Created once and reused across re-enables; only its texture is rebound.
            if (!_material)
            {
                _material = new Material(material)
                {
                    hideFlags = HideFlags.DontSave,
                    name = "__SNAP_MATERIAL__",
                };
            }

            _material.SetTexture(ShaderProperty.MainTex, _renderTexture);
            if (image)
            {
                image.material = _material;
                image.SetMaterialDirty();
            }
        }

        private void release_texture()
        {
            if (_renderTexture)
            {
                RenderTexture.ReleaseTemporary(_renderTexture);
                _renderTexture = null;
            }

            if (_camera)
                _camera.targetTexture = null;
        }


        /// <summary>
        /// The camera and material are kept for the next enable; only the texture is returned.
        /// </summary>
        protected override void OnDisable()
        {
            _source = null;
            release_texture();
        }

        protected override void OnDestroy()
        {
            if (_renderTexture) RenderTexture.ReleaseTemporary(_renderTexture);
            _renderTexture = null;
            if (_material) DestroyImmediate(_material);
            _material = null;
            if (_camera) DestroyImmediate(_camera.gameObject);
            _camera = null;
        }
    }
}
