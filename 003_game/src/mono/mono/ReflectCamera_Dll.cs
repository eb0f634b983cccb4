/*
 * Renders a planar reflection into a texture and feeds it to the material of this object's
 * renderer. On each tick in which the main camera sees the renderer's bounds, the component joins
 * a RenderCache keyed by plane, offset, rotation, culling mask and downsampling. Components with
 * equal keys share one hidden camera and one temporary texture. The cache renders the main view
 * through a reflection matrix, and the texture and alpha are written into the material. Leaving
 * view or being disabled removes the component from its cache, and the last user leaving frees the
 * camera and texture.
 */
using System.Collections.Generic;
using XLua;
using UnityEngine;
using pure.refactor;
using pure.utils.mathTools;
using game.manager;

namespace game.mono.mono
{
    public abstract class ReflectCamera_Dll : TickableMono
    {
        /// <summary>
        /// Set for the duration of a cache render so that no other cache starts one before it ends.
        /// </summary>
        private static bool is_rendering;
        private static readonly List<RenderCache> cacheList = new List<RenderCache>();

        public Vector3 up = Vector3.up;
        public Vector3 rotation;
        public Vector3 offset;
        [Range(0.1f, 1f)]
        public float alpha = 1;

        [LayerType]
        public int mask = (1 << 15) | (1 << 16);
        [Range(0, 8)]
        public int downSampleRate = 2;
        private Material _reflectionMaterial;
        private Renderer _renderer;
        private RenderCache _cache;
        private int _renderFrame;

        private int _alphaId;
        private int _reflectionTexId;
        static ReflectCamera_Dll()
        {
            // Removing before adding keeps the handler from being registered twice.
            EntityManager.ClearCallback -= clear_cache;
            EntityManager.ClearCallback += clear_cache;
        }

        /// <summary>
        /// Builds the reflection across the plane n·p + d = 0. The upper 3×3 block is I − 2nnᵀ and
        /// the translation is −2dn, which is exact only for a unit normal. Example: n = (0,1,0) and
        /// d = −2 (the plane y = 2) give m11 = −1 and m13 = 4, so y = 5 maps to −5 + 4 = −1, the
        /// mirror of 5 across 2.
        /// </summary>
        private static Matrix4x4 caculate_reflect_matrix(Vector3 normal, float d)
        {
            return new Matrix4x4
            {
                m00 = 1 - 2 * normal.x * normal.x,
                m01 = -2 * normal.x * normal.y,
                m02 = -2 * normal.x * normal.z,
                m03 = -2 * d * normal.x,

                m10 = -2 * normal.x * normal.y,
                m11 = 1 - 2 * normal.y * normal.y,
                m12 = -2 * normal.y * normal.z,
                m13 = -2 * d * normal.y,

                m20 = -2 * normal.x * normal.z,
                m21 = -2 * normal.y * normal.z,
                m22 = 1 - 2 * normal.z * normal.z,
                m23 = -2 * d * normal.z,

                m30 = 0,
                m31 = 0,
                m32 = 0,
                m33 = 1
            };
        }

        private static bool tryget_cache(ReflectCamera_Dll data, out RenderCache cache)
        {
            // Describes the plane through this object's position with normal up: up (0,1,0) at
            // height 3 gives d = −3.
            var d = -(Vector3.Dot(data.up, data.transform.position));
            for (int i = 0; i < cacheList.Count; i++)
            {
                var cc = cacheList[i];
                // Unity's Vector3 == compares approximately, and d is matched within 0.00001, so
                // near-equal mirrors share one cache.
                if (cc.up == data.up && cc.offset == data.offset && cc.rotation == data.rotation
                    && cc.mask == data.mask && cc.sampleRate == data.downSampleRate
                    && Mathf.Abs(d - cc.d) < 0.00001f)
                {
                    cache = cc;
                    return true;
                }
            }
            cache = null;
            return false;
        }

        private static RenderCache retrive(ReflectCamera_Dll data)
        {
            RenderCache cache;
            if (tryget_cache(data, out cache))
            {
                return cache;
            }
            var d = -(Vector3.Dot(data.up, data.transform.position));
            cache = new RenderCache()
            {
                up = data.up,
                rotation = data.rotation,
                offset = data.offset,
                d = d,
                mask = data.mask,
                sampleRate = data.downSampleRate,
            };
            // Entries stay in the list after their users leave; only clear_cache removes them.
            cacheList.Add(cache);
            return cache;
        }

        private static void copy_camera_setting(Camera src, Camera dst)
        {
            if (dst == null || src == null)
            {
                return;
            }
            ShadowMath.CopySetting(src, dst);
            dst.backgroundColor = Color.black;
            // After the main camera's settings are copied, the clear is solid black, so areas with
            // nothing reflected render black.
            dst.clearFlags = CameraClearFlags.SolidColor;
        }

        private static void clear_cache()
        {
            for(int i = 0; i < cacheList.Count; i++)
            {
                cacheList[i].Clear();
            }
            cacheList.Clear();
        }
        private void update_material()
        {
            if(!_reflectionMaterial)
            {
                // sharedMaterial is written below, so every renderer using this material receives
                // the same reflection texture and alpha. If no material is found, the lookup is
                // repeated on every tick.
                _reflectionMaterial = _renderer.sharedMaterial;
                _alphaId = Shader.PropertyToID("_Alpha");
                _reflectionTexId = Shader.PropertyToID("_ReflectionTex");
            }
            if(_reflectionMaterial)
            {
                _reflectionMaterial.SetTexture(_reflectionTexId, _cache.texture);
                _reflectionMaterial.SetFloat(_alphaId, alpha);
            }
        }
        [BlackList]
        public override void Tick(double now)
        {
            // Falls back to Camera.current when SceneCenter has no main camera. With neither
            // camera, or a disabled one, nothing happens this tick.
            var main = SceneCenter.mainCamera ? SceneCenter.mainCamera : Camera.current;
            if (!main || !main.enabled)
            {
                return;
            }
            if(!_renderer)
            {
                _renderer = GetComponent<Renderer>();
            }
            // This component's own tick count is handed to the cache as a frame number. The cache
            // skips a repeated number, so among components sharing a cache with equal counts, only
            // the first to tick renders.
            _renderFrame++;
            var planes = GeometryUtility.CalculateFrustumPlanes(main);
            if(GeometryUtility.TestPlanesAABB(planes, _renderer.bounds))
            {
                update_cache();
                _cache.Render(_renderFrame);
                update_material();
            }
            else if(_cache != null)
            {
                // When out of view, leaving the cache may free its camera and texture if this was
                // the last user.
                _cache.Remove(this);
                _cache = null;
            }
        }

        private void update_cache()
        {
            if(_cache == null)
            {
                // Joins an existing cache with matching settings or creates a new one. The key is
                // taken at this moment, so later changes to up, offset, rotation, mask or
                // downSampleRate, or moving the object, apply only after the component leaves view
                // or is disabled and rejoins.
                _cache = retrive(this);
                _cache.Add(this);
            }
        }

        protected override void OnDisable()
        {
            if(_cache != null)
            {
                _cache.Remove(this);
                _cache = null;
            }
            base.OnDisable();
        }

        /// <summary>
        /// One reflection setup: key fields copied from the component that created it, the set of
        /// components currently using it, and the camera and texture they share.
        /// </summary>
        private class RenderCache
        {
            internal Vector3 up;
            internal Vector3 rotation;
            internal Vector3 offset;
            internal float d;
            internal int mask;
            internal int sampleRate;
            internal RenderTexture texture { get; private set; }

            private Camera _main;
            private Camera _reflectCam;

            private HashSet<ReflectCamera_Dll> _renders = new HashSet<ReflectCamera_Dll>();

            private int _renderFrame;

            private void ensure_enviorment()
            {
                if(!_main)
                {
                    // The main camera is resolved once and kept until it is destroyed.
                    _main = SceneCenter.mainCamera ? SceneCenter.mainCamera : Camera.current;
                }
                if(!_reflectCam)
                {
                    // The camera is created disabled so that it renders only through the explicit
                    // Render call, and its object is flagged not to be saved.
                    var obj = new GameObject(string.Format("__REFLECT_CAM_{0}", d));
                    _reflectCam = obj.AddComponent<Camera>();
                    _reflectCam.CopyFrom(_main);
                    _reflectCam.cullingMask = mask;
                    _reflectCam.enabled = false;
                    obj.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
                }
                // Screen size is shifted right by sampleRate: 1920×1080 at 2 gives 480×270, and 0
                // keeps the full size. A size change releases the old temporary texture and gets a
                // new one.
                var width = Screen.width >> sampleRate;
                var height = Screen.height >> sampleRate;
                if(!texture || texture.width != width || texture.height != height)
                {
                    if (texture)
                    {
                        RenderTexture.ReleaseTemporary(texture);
                    }
                    texture = RenderTexture.GetTemporary(width, height, 16, RenderTextureFormat.ARGB32);
                }
            }

            internal void Render(int frame)
            {
                if(_renders.Count == 0)
                {
                    return;
                }
                // Skips a repeated frame number, so a cache renders at most once for the same
                // number.
                if(_renderFrame == frame)
                {
                    return;
                }
                _renderFrame = frame;
                if(is_rendering)
                {
                    return;
                }
                is_rendering = true;
                ensure_enviorment();
                copy_camera_setting(_main, _reflectCam);
                _reflectCam.targetTexture = texture;
                var reflectMat = caculate_reflect_matrix(up, d);
                var remat = Matrix4x4.identity;
                MatrixUtils.Rotate(ref remat, rotation, Vector3.zero);
                remat = Matrix4x4.TRS(offset, Quaternion.identity, Vector3.one) * remat;
                // The world is mirrored first, then seen through the main camera's view, then
                // rotated and shifted in view space, with the offset applied after the rotation.
                _reflectCam.worldToCameraMatrix = remat * _main.worldToCameraMatrix * reflectMat;
                // A mirror matrix flips triangle winding, so culling is inverted for this render
                // only and restored right after it.
                GL.invertCulling = true;
                _reflectCam.Render();
                GL.invertCulling = false;
                is_rendering = false;
            }

            internal void Add(ReflectCamera_Dll data)
            {
                _renders.Add(data);
            }

            internal void Remove(ReflectCamera_Dll data)
            {
                _renders.Remove(data);
                // The last user leaving frees the texture and camera, but the cache stays in
                // cacheList. A destroyed camera compares as null, so ensure_enviorment rebuilds
                // both if the cache is joined again.
                if (_renders.Count == 0)
                {
                    this.Clear();
                }
            }

            internal void Clear()
            {
                if(texture)
                {
                    RenderTexture.ReleaseTemporary(texture);
                    texture = null;
                }
                if(_reflectCam)
                {
                    Object.DestroyImmediate(_reflectCam.gameObject);
                }
            }
        }
    }
}
