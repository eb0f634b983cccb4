/*
 * Scene components that build a `NavScene` from themselves on Awake and register it with
 * `EntityManager`. On OnDestroy they unregister and dispose it. The component on layer 0 also owns
 * the global `SceneCenter.aoi` quadtree: it rebuilds the quadtree over the scene's rect on
 * creation and disposes it on destroy. `Navigator_Dll` additionally destroys its MeshCollider's
 * shared mesh and disables the collider before building, while `NaviMesh_Dll` builds directly.
 * Both expose `storeData` through `GetNavData`.
 */
using game.ai.entity;
using game.manager;
using pure.assetdb;
using pure.physic;
using pure.utils.debug;
using System;

namespace game.physic
{
    public abstract class NavBase : UnityEngine.MonoBehaviour
    {
        public abstract NavScene navScene { get; }

        public abstract byte[] GetNavData();

    }
    public abstract class Navigator_Dll : NavBase
    {
        [UnityEngine.HideInInspector]
        public short layer;
        [UnityEngine.HideInInspector]
        public NavType type;
        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        [UnityEngine.HideInInspector]
        public byte[] storeData = new byte[0];

        public override byte[] GetNavData()
        {
            return storeData;
        }


        NavScene _scene;
        public override NavScene navScene
        {
            get
            {
                return _scene;
            }
        }
        /// <summary>
        /// If construction reports an error, this logs and returns before registering, but `_scene`
        /// keeps the failed instance, so `OnDestroy` still removes and disposes it.
        /// </summary>
        void make_scene()
        {
            if (_scene == null)
            {
                _scene = new NavScene(this);
                if (_scene.error)
                {
                    GlobalLogger.Error(string.Format("init{0} failure", this));
                    return;
                }
            }
            EntityManager.RegisterNav(_scene);
            // Only layer 0 replaces the global quadtree, and it disposes any earlier `AOI_QTree`
            // first so that two are not alive at once.
            if (layer == 0)
            {
                if (SceneCenter.aoi is AOI_QTree old)
                {
                    old.Dispose();
                }
                SceneCenter.aoi = new AOI_QTree(6, _scene.rect);
            }
        }
        protected void Awake()
        {
            UnityEngine.MeshCollider mc = GetComponent<UnityEngine.MeshCollider>();
            // The shared mesh is destroyed immediately, and the collider is then disabled so it no
            // longer takes part in Unity physics.
            if (mc && mc.sharedMesh)
            {
                UnityEngine.Object.DestroyImmediate(mc.sharedMesh);
            }
            if (mc)
            {
                mc.enabled = false;
            }
            make_scene();
        }

        protected void OnDestroy()
        {
            if (_scene != null)
            {
                EntityManager.RemoveNav(_scene);
                _scene.Dispose();
                _scene = null;
            }
            // Layer 0 clears the global quadtree even when the scene failed to build, since
            // `make_scene` may have left an older quadtree in place.
            if (layer == 0)
            {
                if (SceneCenter.aoi != null)
                {
                    SceneCenter.aoi.Dispose();
                    SceneCenter.aoi = null;
                }
            }
        }
    }
    /// <summary>
    /// Same lifecycle as `Navigator_Dll`, without any MeshCollider handling.
    /// </summary>
    public abstract class NaviMesh_Dll : NavBase
    {
        [UnityEngine.HideInInspector]
        public short layer;
        [UnityEngine.HideInInspector]
        public NavType type;

        [UnityEngine.HideInInspector]
        public byte[] storeData = new byte[0];


        NavScene _scene;
        public override NavScene navScene
        {
            get
            {
                return _scene;
            }
        }
        public override byte[] GetNavData()
        {
            return storeData;
        }
        /// <summary>
        /// A failed build is logged and left unregistered, exactly as in
        /// `Navigator_Dll.make_scene`.
        /// </summary>
        void make_scene()
        {
            if (_scene == null)
            {
                _scene = new NavScene(this);
                if (_scene.error)
                {
                    GlobalLogger.Error(string.Format("init{0} failure", this));
                    return;
                }
            }
            EntityManager.RegisterNav(_scene);
            if (layer == 0)
            {
                if (SceneCenter.aoi is AOI_QTree old)
                {
                    old.Dispose();
                }
                SceneCenter.aoi = new AOI_QTree(6, _scene.rect);
            }
        }
        protected void Awake()
        {
            make_scene();
        }

        protected void OnDestroy()
        {
            if (_scene != null)
            {
                EntityManager.RemoveNav(_scene);
                _scene.Dispose();
                _scene = null;
            }
            if (layer == 0)
            {
                if (SceneCenter.aoi != null)
                {
                    SceneCenter.aoi.Dispose();
                    SceneCenter.aoi = null;
                }
            }
        }
    }
}
