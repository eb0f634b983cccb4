/*
 * Owns a generated container with a camera that renders into a RenderTexture sized to this
 * RectTransform and shown through the material on the image. Subclasses supply the projection in
 * UpdateCameraProjection, which runs on enable, on each texture rebuild and when cameraSetting
 * changes. Enabling creates the container if it is missing and builds the texture; a resize
 * rebuilds the texture. Disabling or destroying tears the container down: the camera is destroyed
 * and other children go back to the pool. An id from a static counter places each container apart
 * from the others.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using pure.ui;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.mathTools;

#pragma warning disable CS0660, CS0661
#pragma warning disable CS0108, CS0109

namespace game.ui
{
    // 管理一个camera 的视口
    public abstract class RTSpaceCore : UIBehaviour
    {
        /// <summary>
        /// Used as given and not copied; it receives the texture as _MainTex and is assigned to the
        /// image.
        /// </summary>
        public Material material = null;
        public PImage_Dll image = null;

        // root
        private GameObject _cameraObj = null;
        [System.NonSerialized] private RectTransform _rectTransform = null;

        [System.NonSerialized] private RenderTexture _renderTexture = null;
        /// <summary>
        /// Size and HDR key of the live texture, used to skip rebuilding.
        /// </summary>
        private RTCache _rt_cache = new RTCache(64, 64);


        // public
        public RectTransform rectTransform => _rectTransform;
        public RenderTexture renderTexture => _renderTexture;
        public Camera renderCamera { get; private set; } = null;
        public Transform space { get; private set; } = null;

        private PortraitSetting_Dll _setting = null;
        /// <summary>
        /// The setter recomputes the projection only when a different setting is assigned.
        /// </summary>
        public PortraitSetting_Dll cameraSetting
        {
            get => _setting;
            set
            {
                if (_setting != value)
                {
                    _setting = value;
                    UpdateCameraProjection();
                }
            }
        }
        #region program

        /// <summary>
        /// Static across all instances; each Awake takes the next value, so ids run 1, 2, 3 and so
        /// on.
        /// </summary>
        static int count = 1;
        int _uniqueId = 0;

        protected override void Awake()
        {
            _uniqueId = count++;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!_rectTransform)
                _rectTransform = GetComponent<RectTransform>();
            build_container();
            // Runs even when build_texture returned early, so the projection is set on every
            // enable.
            UpdateCameraProjection();
        }

        /// <summary>
        /// Only enabled components rebuild; a disabled one rebuilds on its next enable.
        /// </summary>
        protected override void OnRectTransformDimensionsChange()
        {
            if (!isActiveAndEnabled)
                return;
            build_texture();
        }

        /// <summary>
        /// The container is parented under the long-lived object when one exists, and otherwise at
        /// the scene root.
        /// </summary>
        private void build_container()
        {
            if (!space)
            {
                var go = new GameObject("__RT_PORTRAIT_SPACE__") {hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild};
                space = go.transform;
                var long_liveObject = GameObjectUtils.longLiveObject;
                var parent = long_liveObject ? long_liveObject.transform : null;
                space.SetParent(parent, false);
                // Id 3 places the container at (-3000,-3000,-3000), so each instance renders its
                // own region.
                space.position = Vector3.one * 1000 * -_uniqueId;
                _cameraObj = new GameObject("__RT_PORTRAIT_SPACE_CAMERA__") {hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild};
                _cameraObj.transform.SetParent(space.transform, false);

                renderCamera = _cameraObj.AddComponent<Camera>();
                renderCamera.allowHDR = false;
                renderCamera.allowMSAA = false;
                // Clears to transparent black, so only rendered content covers the UI behind the
                // image.
                renderCamera.clearFlags = CameraClearFlags.SolidColor;
                renderCamera.backgroundColor = new Color(0, 0, 0, 0);
            }

            renderCamera.enabled = true;
            build_texture();
        }

        /// <summary>
        /// Keys the texture on rect size and HDR, which is always false here. The texture is a new
        /// RenderTexture that release_texture destroys, not one from the temporary pool.
        /// </summary>
        private void build_texture()
        {
            if (!renderCamera || !_rectTransform)
                return;
            var r = _rectTransform.rect;
            RTCache c = new RTCache(r.size, renderCamera.allowHDR);
            #region Not Change
            if ((c == _rt_cache) && _renderTexture)
                return;
            _rt_cache = c;
            #endregion
            this.release_texture();

            _renderTexture = new RenderTexture(c.w, c.h, 16, c.hdr ?
                RenderTextureFormat.ARGBHalf : RenderTextureFormat.ARGB32)
            { hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild, name = "__RT_PORTRAIT_RENDER_TEXTURE__" };

            renderCamera.targetTexture = _renderTexture;
            UpdateCameraProjection();

            material.SetTexture("_MainTex", renderTexture);
            if (image)
            {
                image.material = material;
                image.SetMaterialDirty();
            }
        }

        private void release_texture()
        {
            if (_renderTexture)
            {
                if (renderCamera)
                    renderCamera.targetTexture = null;
                Object.DestroyImmediate(_renderTexture);
                _renderTexture = null;
            }
        }

        /// <summary>
        /// The loop ends only if each step removes child 0 from the container, and DestroyImmediate
        /// does that for the camera. Fields are nulled, so a second call finds nothing left to do.
        /// </summary>
        private void clear_renderer()
        {
            release_texture();
            // destroy space_root
            if (space)
            {
                while (space.childCount > 0)
                {
                    GameObject go = space.GetChild(0).gameObject;
                    if (go == _cameraObj)
                    {
                        Object.DestroyImmediate(go);
                        continue;
                    }

                    GameObjectPool.Back(go);
                }

                Object.DestroyImmediate(space.gameObject);
                space = null;
            }

            _cameraObj = null;
            renderCamera = null;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            clear_renderer();
        }

        /// <summary>
        /// Clears the container before the base class tears down.
        /// </summary>
        protected override void OnDestroy()
        {
            clear_renderer();
            base.OnDestroy();
        }

        #endregion

        #region Event

        /// <summary>
        /// Called on enable, on each texture rebuild and when cameraSetting changes; the camera or
        /// texture may be missing at that point.
        /// </summary>
        protected abstract void UpdateCameraProjection();

        #endregion
    }
}
