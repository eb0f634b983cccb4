/*
 * Shows a pooled environment prefab's camera output on a UI Image and forwards preview commands to
 * the CombineModelPreview_Dll entries of its SpaceRoot_Dll by index: renderer swaps, skills,
 * effects, listeners and activation. OnEnable takes the environment from the pool, throwing if no
 * prefab is set, and builds a RenderTexture sized to the rect. A resize rebuilds the texture, and
 * OnDisable destroys it and returns the environment to the pool. The Lua table overloads convert
 * to RenderSlot arrays before delegating, and the index-free methods act on entry 0.
 */
using pure.ui;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using game.ai.entity;
using pure.utils.memory;
using pure.utils.debug;
using game.mono.mono;
using pure.utils.mathTools;
using pure.database;
using XLua;

#pragma warning disable CS0660, CS0661
#pragma warning disable CS0108, CS0109
namespace game.ui
{
    public abstract class RTSpace_Dll : UIBehaviour, IUIElement
    {
        #region sets

        // private
        [SerializeField] private RectTransform _rectTransform = null;

        private Transform _space = null;
        private Camera _camera = null;
        private RenderTexture _renderTexture = null;

        private SpaceRoot_Dll _spaceRoot = null;
        private RTCache _rtex = new RTCache(64, 64);

        /// <summary>
        /// Transform of preview entry 0, or null when there is no space root; a missing entry also
        /// logs an error.
        /// </summary>
        public Transform modelRoot => _spaceRoot ? get_previewat(0)?.transform : null;
        #endregion

        #region programs

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!_rectTransform)
                _rectTransform = GetComponent<RectTransform>();
            build_container();
            build_texture();
        }

        /// <summary>
        /// Bounds-checks against cbs and logs on every miss: with two entries, index 2 or -1
        /// returns null and logs.
        /// </summary>
        private CombineModelPreview_Dll get_previewat(int index)
        {
            if (!_spaceRoot)
            {
                GlobalLogger.Error($"{name} has no space root");
                return null;
            }
            var r = (index >= 0) && (index < _spaceRoot.cbs.Length) ? _spaceRoot.cbs[index] : null;
            if (!r)
            {
                GlobalLogger.Error($"{name} has no CombineModelPreview at {index}");
                return null;
            }

            return r;
        }

        #region API

        /// <summary>
        /// Does nothing beyond the log in get_previewat when the index has no preview.
        /// </summary>
        public void ChangeRendererAt(int index, RenderSlot[] slots)
        {
            var p = get_previewat(index);
            if(p)
            {
                p.ChangeRenderer(slots);
            }
        }

        /// <summary>
        /// A null table becomes an empty buffer, so the renderer change still runs with zero slots.
        /// </summary>
        public void ChangeRendererAt(int index, LuaTable tb)
        {
            ChangeRendererAt(index, tb != null ? tb.Cast<RenderSlot[]>() : ZeroBuffer<RenderSlot>.Buffer);
        }

        public void ChangeRenderer(RenderSlot[] slots)
        {
            var p = get_previewat(0);
            if (p)
            {
                p.ChangeRenderer(slots);
            }
        }

        /// <summary>
        /// Same conversion as the indexed overload, applied to entry 0.
        /// </summary>
        public void ChangeRenderer(LuaTable tb)
        {
            ChangeRenderer(tb != null ? tb.Cast<RenderSlot[]>() : ZeroBuffer<RenderSlot>.Buffer);
        }

        /// <summary>
        /// Shortcut for entry 0.
        /// </summary>
        public void PlaySkill(int skillIndex)
        {
            PlaySkillAt(0, skillIndex);
        }

        public void PlaySkillAt(int index, int skillIndex)
        {
            var p = get_previewat(index);
            if(p) p.Play(skillIndex);
        }

        /// <summary>
        /// Shortcut for entry 0.
        /// </summary>
        public void SetFx(int fxIndex, string fx)
        {
            SetFxAt(0, fxIndex, fx);
        }

        public void SetFxAt(int index, int fxIndex, string fx)
        {
            var p = get_previewat(index);
            if (p) p.SetFxAt(fxIndex, fx);
        }

        public void SetSkillListenerAt(int index, ISpaceSkillListener listener)
        {
            var p = get_previewat(index);
            if (p) p.skillListener = listener;
        }

        /// <summary>
        /// Only activates the preview; nothing here deactivates it.
        /// </summary>
        public void SetEnableAt(int index)
        {
            var p = get_previewat(index);
            if (p) GameObjectUtils.SetActive(p.gameObject, true);
        }
        #endregion

        /// <summary>
        /// Every instance of this class places its environment at (-100,-100,-100) and asks its
        /// camera for depth and depth-normals textures.
        /// </summary>
        private void build_container()
        {
            if (!enviorment)
            {
                throw new System.Exception("No Prefab found");
            }

            if (!_space)
            {
                // Fetched with LongLife, whatever life mode the prefab would otherwise get.
                var go = GameObjectPool.Get(enviorment, LifeMode.LongLife);
                go.transform.SetParent(GameObjectUtils.longLiveObject.transform, false);
                go.name = "__RT_SPACE__" + enviorment.name;
                go.transform.position = Vector3.one * -100;

                _space = go.transform;
                _camera = go.GetComponentInChildren<Camera>();
                _camera.depthTextureMode = DepthTextureMode.Depth | DepthTextureMode.DepthNormals;

                // May be null when the prefab root lacks SpaceRoot_Dll; preview calls then log and
                // do nothing.
                _spaceRoot = go.GetComponent<SpaceRoot_Dll>();
            }

            GameObjectUtils.SetActive(_space.gameObject, true);
        }

        /// <summary>
        /// Disabled components skip this and rebuild on their next enable.
        /// </summary>
        protected override void OnRectTransformDimensionsChange()
        {
            if (!isActiveAndEnabled)
                return;
            build_texture();
        }

        /// <summary>
        /// Same rect-size and HDR key as the other render spaces; the texture is created with new
        /// and released with DestroyImmediate.
        /// </summary>
        private void build_texture()
        {
            if (!_camera || !_rectTransform)
                return;
            var r = _rectTransform.rect;
            RTCache c = new RTCache(r.size, _camera.allowHDR);
            #region NotChange
            if ((c == _rtex) && _renderTexture)
                return;
            _rtex = c;
            #endregion
            this.release_texture();
            _renderTexture = new RenderTexture(c.w, c.h, 16, c.hdr ?
                RenderTextureFormat.ARGBHalf : RenderTextureFormat.ARGB32)
            { hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild, name = "__RT_SPACE_RENDER_TEXTURE__" };

            _camera.targetTexture = _renderTexture;
            update_project();

            material.SetTexture("_MainTex", _renderTexture);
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
                if (_camera)
                    _camera.targetTexture = null;
                Object.DestroyImmediate(_renderTexture);
                _renderTexture = null;
            }
        }

        /// <summary>
        /// The aspect comes from the texture, so 300x150 gives 2, and the projection is shifted by
        /// center.
        /// </summary>
        private void update_project()
        {
            if (_camera && _renderTexture)
            {
                _camera.aspect = _renderTexture.width / (float)_renderTexture.height;
                Perspective_LH.Offset(_camera, center);
            }
        }

        /// <summary>
        /// Resets the cache key so the next enable always allocates a new texture.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            release_texture();
            _rtex = new RTCache(64, 64);
            if (_space)
            {
                GameObjectPool.Back(_space.gameObject);
                _space = null;
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Projection offset passed to Perspective_LH.Offset; it defaults to (0.5, 0.5).
        /// </summary>
        public Vector2 center = new Vector2(0.5f, 0.5f);

        #endregion

        #region extra

        public Image image = null;
        public Material material = null;
        public GameObject enviorment = null;

        /// <summary>
        /// Explicit IUIElement members forward to the component's own name and transform.
        /// </summary>
        string IUIElement.name => base.name;
        Transform IUIElement.transform => base.transform;

        #endregion
    }
}
