/*
 * Renders a 3D environment through its own camera into a temporary RenderTexture, which a private
 * copy of the material shows on a UI Image. OnEnable reads the environment either from a pooled
 * prefab reference or through a loading coroutine, builds the texture and registers with
 * Canvas3DManager. Each Render call first steps any pending load, then updates the space position,
 * rebuilds the texture on a size change, recomputes screen bounds, frustum and projection, renders
 * the registered Graphic3D objects, and under OnDirty forces one camera render when marked dirty.
 * SetOrder picks both a world offset and a culling layer, which is shared with the Graphic3D set.
 */
using System;
using System.Collections;
using pure.ui;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using pure.utils.debug;
using pure.utils.memory;
using pure.assetdb;
using pure.utils.mathTools;
using System.Collections.Generic;

namespace game.ui
{
    public abstract class Canvas3D_Dll : UIBehaviour
    {

        /// <summary>
        /// Always leaves the camera enabled so Unity renders it every frame; OnDirty disables it,
        /// and call_render renders it by hand only after MarkRebuild.
        /// </summary>
        public enum RenderPolicy
        {
            Always,
            OnDirty
        }

        /// <summary>
        /// DirectRef takes the enviorment prefab at once; ExtraLoad reads envAsset through a
        /// coroutine that Render steps.
        /// </summary>
        public enum EnviormentSource
        {
            DirectRef,
            ExtraLoad
        }

        #region 属性特性

        /// <summary>
        /// When true, cullMask derives the layer from order and on_order_change pushes it out; when
        /// false, the environment's own layer is used and on_order_change does nothing.
        /// </summary>
        public bool autoLayer = true;
        public float scale = 5f;
        /// <summary>
        /// Projection offset passed to Perspective_LH.Offset in update_project.
        /// </summary>
        public Vector2 center = Vector2.zero;

        #endregion

        #region 字段种类

        public Image image;
        public Material material;

        /// <summary>
        /// -1 means no order assigned; it is reset on enable and disable so that the next SetOrder
        /// with another value is applied.
        /// </summary>
        public int order = -1;
        /// <summary>
        /// Life mode handed to GameObjectPool.Get for the environment instance.
        /// </summary>
        public LifeMode envLife;

        public EnviormentSource envSource;
        /// <summary>
        /// Chooses loader.Read over loader.Load in load_asset.
        /// </summary>
        public bool instantLoad = false;
        public GameObject enviorment;
        public AssetPtr envAsset;

        /// <summary>
        /// When set, the space stays at the origin instead of being offset by order.
        /// </summary>
        public bool fixZeroPosition;
        public RenderPolicy renderPolicy;

        #endregion

        #region 字段

        /// <summary>
        /// World-space bounds of the camera view at the camera's depth, recomputed in every
        /// prev_render.
        /// </summary>
        [NonSerialized] public Rect frustm;
        /// <summary>
        /// Screen bounds of the image rect, recomputed in every prev_render.
        /// </summary>
        [NonSerialized] public Rect screen;

        // root data
        [SerializeField, HideInInspector]
        private RectTransform _rectTransform = null;
        [NonSerialized]
        private Transform _space = null;
        [NonSerialized]
        private Camera _camera = null;
        [NonSerialized]
        private Light _light = null;
        [NonSerialized]
        private RenderTexture _renderTexture = null;
        private SpaceExtra_Dll _extra = null;
        private Material _material = null;
        /// <summary>
        /// Size and HDR key of the current texture; build_texture compares against it to skip
        /// reallocation.
        /// </summary>
        private RTCache _rtex = new RTCache(64, 64);
        /// <summary>
        /// Graphic3D objects registered through Add and Remove; each is rendered in prev_render and
        /// told of layer changes.
        /// </summary>
        private readonly HashSet<Graphic3D> _graphics = new HashSet<Graphic3D>();

        /// <summary>
        /// Dirty flag set by MarkRebuild and consumed by call_render.
        /// </summary>
        private bool _rebuild = false;

        #endregion

        /// <summary>
        /// Returns a layer index, not a bit mask; callers shift 1 by it. Under autoLayer, order 5
        /// gives 27, order 15 gives 20, and order 30 is clamped up to 20.
        /// </summary>
        public Int32 cullMask
        {
            get
            {
                // 32 个图层 至多32个UI
                if (!autoLayer)
                {
                    // Uses the environment object's layer, or 0 when there is no environment.
                    return !enviorment ? 0 : enviorment.layer;
                }

                return Mathf.Max(32 - order, (5 + 15));
            }
        }

        #region props
        public Camera cam => _camera;
        public Transform space => _space;
        #endregion

        #region APIs

        internal void Add(Graphic3D grp) { _graphics.Add(grp); }
        internal void Remove(Graphic3D grp) { _graphics.Remove(grp); }

        /// <summary>
        /// Sends the layer as a single-bit mask to the camera and light, and as a raw index to each
        /// Graphic3D.
        /// </summary>
        private void on_order_change()
        {
            if (!autoLayer)
            {
                return;
            }
            int cmask = cullMask;
            if (_camera)
            {
                _camera.cullingMask = 1 << cmask;
            }

            if (_light)
            {
                _light.cullingMask = 1 << cmask;
            }

            foreach (var grp in _graphics)
            {
                grp.OnOrderChange(cmask);
            }
        }

        /// <summary>
        /// Ignored when the order is unchanged; otherwise the space is moved and relayered.
        /// </summary>
        internal void SetOrder(Int32 v)
        {
            if (order == v)
                return;
            order = v;
            update_space_position();
            on_order_change();
        }

        private void update_space_position()
        {
            if (!_space)
            {
                return;
            }

            // Each order gets its own world offset so environments do not overlap: order 2 gives
            // (-300,-300,-300), and order -1 gives the origin.
            _space.transform.position = fixZeroPosition ? Vector3.zero : Vector3.one * (1 + order) * -100;
        }

        #endregion

        #region programs

        /// <summary>
        /// The material copy is made only once and survives disable; OnDestroy destroys it. Under
        /// ExtraLoad there is no camera yet, so build_texture returns early and the texture is
        /// created later by Render.
        /// </summary>
        protected override void OnEnable()
        {
            if (!_rectTransform)
                _rectTransform = GetComponent<RectTransform>();

            if (image)
                image.enabled = true;

            if (!_material)
            {
                _material = new Material(material)
                { hideFlags = HideFlags.DontSave, name = "__CANVAS_3D_MATERIAL__" + name };
            }

            order = -1;
            if (envSource == EnviormentSource.DirectRef)
            {
                build_direct_ref();
            }
            else
            {
                // The coroutine is not started through Unity; Render advances it one step per
                // call.
                _loading = load_asset();
            }
            build_texture();
            _rebuild = true;
            Canvas3DManager.RegisterCanvas(this);
        }

        public void MarkRebuild()
        {
            _rebuild = true;
        }

        /// <summary>
        /// While the load is pending, each call advances one step and returns; on the call where
        /// MoveNext returns false, the loader is cleared and rendering goes ahead in that same
        /// call.
        /// </summary>
        internal void Render()
        {
            if (_loading != null && !_loading.MoveNext())
                _loading = null;
            if (_loading != null)
                return;
            
            if (_extra)
            {
                _extra.Render();
            }

            // Applied on every frame because the space may have been created after SetOrder ran.
            update_space_position();
            build_texture();
            prev_render();
            call_render();
        }

        /// <summary>
        /// The flag is cleared under both policies, but only OnDirty renders by hand, since under
        /// Always the enabled camera already renders.
        /// </summary>
        private void call_render()
        {
            if (!_rebuild)
                return;
            _rebuild = false;
            if (renderPolicy != RenderPolicy.OnDirty)
            {
                return;
            }
            if (!_camera) return;
            // 强制更新
            _camera.Render();
        }

        /// <summary>
        /// Resets the cache key and order so that the next enable rebuilds the texture and the next
        /// SetOrder is applied again.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            _rtex = new RTCache(64, 64);
            this.release_texture();
            release_enviorment();
            Canvas3DManager.RemoveCanvas(this);
            order = -1;
            _loading = null;
        }

        /// <summary>
        /// Calls OnExit on the extra component, returns the space to the pool and detaches the
        /// camera from the texture before dropping the references.
        /// </summary>
        private void release_enviorment()
        {
            if (_extra)
            {
                _extra.OnExit();
                _extra = null;
            }

            if (_space)
            {
                GameObjectPool.Back(_space.gameObject);
                _space = null;
            }

            if (_camera)
            {
                _camera.targetTexture = null;
            }
            _camera = null;
            _light = null;
        }

        /// <summary>
        /// Destroys the material copy created in OnEnable.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_material)
            {
                GameObject.DestroyImmediate(_material);
                _material = null;
            }
        }

        // RenderTexture 需要被设置到 材质上才有效
        private void prev_render()
        {
            if (!_camera)
                return;
            screen = image.rectTransform.GetScreenBounds();
            var rviewport = new Vector2(_renderTexture.width, _renderTexture.height);
            frustm = calc_frustum(_camera, rviewport);
            foreach (var grp in _graphics)
            {
                grp.Render();
            }
            update_project();
        }

        /// <summary>
        /// Casts from the screen point with the ray origin moved to zero, onto a plane at depth
        /// vp.z facing -z; returns the hit point, or vp itself when there is no hit.
        /// </summary>
        private static Vector3 raycast_point(Camera cam, Vector3 vp)
        {
            Ray ray = cam.ScreenPointToRay(vp);
            ray.origin = Vector3.zero;
            Vector3 zero = new Vector3(0, 0, vp.z);
            Plane plane = new Plane(Vector3.back, zero);
            if (plane.Raycast(ray, out var len))
            {
                return ray.GetPoint(len);
            }

            return vp;
        }

        // 计算摄像机的视锥体[AABB]
        // 计算设备UI的视口范围[AABB]=>[viewport]
        private static Rect calc_frustum(Camera cam, Vector2 viewport)
        {
            Vector3[] ss = VectorMath.verts;
            var z = -cam.transform.localPosition.z;
            viewport *= 0.5f;
            ss[0] = raycast_point(cam, new Vector3(-viewport.x, -viewport.y, z));
            ss[1] = raycast_point(cam, new Vector3(-viewport.x, viewport.y, z));
            ss[2] = raycast_point(cam, new Vector3(viewport.x, viewport.y, z));
            ss[3] = raycast_point(cam, new Vector3(viewport.x, -viewport.y, z));
            return RectMath2F.CaculateBoundary(ss);
        }

        /// <summary>
        /// Non-null while the ExtraLoad coroutine has not finished.
        /// </summary>
        private IEnumerator _loading = null;

        /// <summary>
        /// Throws when no prefab is set; a space that already exists is reused and only
        /// reactivated.
        /// </summary>
        private void build_direct_ref()
        {
            if (!enviorment)
            {
                throw new System.Exception("enviorment is nil");
            }

            if (!_space)
            {
                var go = GameObjectPool.Get(enviorment, envLife);
                setup_enviroment(go);
            }

            GameObjectUtils.SetActive(_space.gameObject, true);
        }

        /// <summary>
        /// On failure it logs and ends with _space null, so Render finds no camera and draws
        /// nothing until the component is enabled again.
        /// </summary>
        private IEnumerator load_asset()
        {

            if (!_space)
            {
                var loader = new PrefabLoader();
                var loading = instantLoad ? loader.Read(envAsset, AssetLife.SceneLife) : loader.Load(envAsset, AssetLife.SceneLife);
                while (loading.MoveNext())
                    yield return null;
                if (!loader.prefab)
                {
                    GlobalLogger.Error($"load {envAsset} fail");
                    yield break;
                }

                var go = GameObjectPool.Get(loader.prefab, envLife);
                go.GetComponent<GameObjectPoolInfo>().autoLayer = false;
                setup_enviroment(go);
            }

            GameObjectUtils.SetActive(_space.gameObject, true);
        }

        /// <summary>
        /// Parents the instance under the long-lived object and caches its first child camera and
        /// light and its root SpaceExtra_Dll. The camera is enabled only under the Always policy.
        /// Layers, image and rebuild flag are then refreshed.
        /// </summary>
        private void setup_enviroment(GameObject go)
        {
            go.transform.SetParent(GameObjectUtils.longLiveObject.transform, false);
            go.hideFlags = HideFlags.DontSave;
            go.name = "__RT_SPACE__" + go.name + "_" + this.name + "__";

            _space = go.transform;
            _camera = go.GetComponentInChildren<Camera>();
            _camera.depthTextureMode = DepthTextureMode.None;
            _camera.allowMSAA = false;
            // On first setup _renderTexture may still be null; build_texture assigns it later.
            _camera.targetTexture = _renderTexture;

            _light = go.GetComponentInChildren<Light>();
            _camera.enabled = renderPolicy != RenderPolicy.OnDirty;

            _extra = go.GetComponent<SpaceExtra_Dll>();
            if (_extra)
            {
                _extra.OnEnter();
            }

            on_order_change();
            if (image)
                image.SetAllDirty();

            MarkRebuild();
        }

        /// <summary>
        /// Keys the texture on the image rect size and camera HDR. An unchanged key with a live
        /// texture returns at once; otherwise the old texture goes back to the pool, a new one is
        /// bound to the camera and material, and a rebuild is marked.
        /// </summary>
        private void build_texture()
        {
            if (!_camera || !_rectTransform)
                return;
            var r = image.rectTransform.rect;
            RTCache c = new RTCache(r.size, _camera.allowHDR);
            #region NotChange
            if ((c == _rtex) && _renderTexture)
                return;
            _rtex = c;
            #endregion
            release_texture();
            _renderTexture = create_texture(c);
            _renderTexture.name = "__RT_SPACE_RENDER_TEXTURE__";
            _camera.targetTexture = _renderTexture;
            update_project();

            _material.SetTexture("_MainTex", _renderTexture);
            if (image)
            {
                image.material = _material;
                image.SetMaterialDirty();
            }
            MarkRebuild();
        }


        /// <summary>
        /// HDR uses ARGBHalf and otherwise ARGB32, with a 16-bit depth buffer, taken from Unity's
        /// temporary pool, so it must be returned through ReleaseTemporary.
        /// </summary>
        private static RenderTexture create_texture(in RTCache cache)
        {
            RenderTextureFormat FMT = cache.hdr ? RenderTextureFormat.ARGBHalf : RenderTextureFormat.ARGB32;
            return RenderTexture.GetTemporary(cache.w, cache.h, 16, FMT);
        }

        private static void release_texture(RenderTexture r)
        {
            RenderTexture.ReleaseTemporary(r);
        }

        /// <summary>
        /// The camera is detached first so it never targets a texture that has gone back to the
        /// pool.
        /// </summary>
        private void release_texture()
        {
            if (!_renderTexture) return;
            if (_camera)
                _camera.targetTexture = null;
            release_texture(_renderTexture);
            _renderTexture = null;
        }

        /// <summary>
        /// The aspect comes from the texture: 512x256 gives 2. The tolerance and the matrix
        /// comparison mean a rebuild is marked only when the projection really changed, so OnDirty
        /// re-renders only then.
        /// </summary>
        private void update_project()
        {
            if (!_camera || !_renderTexture)
                return;
            float aspect = _renderTexture.width / (float)_renderTexture.height;
            if (Mathf.Abs(aspect - _camera.aspect) > 0.0001f)
            {
                _camera.aspect = aspect;
                MarkRebuild();
            }
            Matrix4x4 okm;
            Perspective_LH.Offset(_camera.fieldOfView, _camera.aspect, _camera.nearClipPlane, _camera.farClipPlane, center, out okm);
            if (_camera.projectionMatrix != okm)
            {
                _camera.projectionMatrix = okm;
                MarkRebuild();
            }
        }

        #endregion
    }
}
