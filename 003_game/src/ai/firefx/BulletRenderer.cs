/*
 * Draws a bullet: an auxiliary attached to an IBullet entity that takes its prefab from the pool
 * or loads it, then copies the bullet's position, rotation, scale, time scale and visibility onto
 * it each tick. Building runs as an enumerator stepped once per Tick, so nothing is synced until
 * it finishes, and a failed load leaves no transform, so later ticks do nothing. Values are cached
 * in fields so the transform is written only on change, and the cached values are applied when the
 * object appears. Exit returns the object to GameObjectPool, and after exit any later Tick repeats
 * that cleanup instead of resuming the build.
 */
using pure.lua;
using pure.ticker;
using UnityEngine;

namespace game.ai.firefx
{
    using game.manager;

    using pure.scene.asset;

    using pure.stateMachine;

    using pure.utils.fileTools;
    using pure.utils.mathTools;
    using pure.utils.memory;

    public class BulletRenderer : IAuxInternalTick
    {
        
        /// <summary>
        /// idx lets Action_BulletAdd avoid attaching two renderers for the same index.
        /// </summary>
        public int idx;
        
        private readonly string _asset;
        private IBullet _bullet;
        private Transform _transform;
        private FxBulletPrefab_Dll _fx;

        private Vector3 _position;
        private Vector3 _scale = Vector3.one;
        private Quaternion _rotate;
        private bool _visible = true;

        public GameObject gameObject { get; private set; }

        private bool _played = false;

        public bool mirror;
        public float mirrorSector;
        public bool faceCamera;
        public int supportAngle;
        public float angleOffset;
        
        public BulletRenderer(string asset)
        {
            _asset = asset;
        }

        /// <summary>
        /// Only IBullet entities are accepted and anything else throws; the bullet's name is the
        /// asset path until build replaces it with the prefab's own name.
        /// </summary>
        void IAuxiliary.SetEntity(IEntity entity)
        {
            _bullet = entity as IBullet;
            if (_bullet == null)
            {
                throw new System.Exception($"{entity} is not IBullet");
            }
            _bullet.name = _asset;
        }

        void IAuxiliary.Enter()
        {
        }


        private System.Collections.IEnumerator _building;

        private IBulletRenderModifier[] _modifiers;

        private System.Collections.IEnumerator build()
        {
            // The pool is checked by file name first; only on a miss is the asset loaded, yielding
            // one step per Tick until the load is done.
            if (!GameObjectPool.TryGetPrefab(FileTools.GetFileName(this._asset), LifeMode.SceneLife, out GameObject tpl))
            {
                var loader = pure.assetdb.AssetUtils.Load<GameObject>(_asset);
                while (!loader.isDone)
                {
                    yield return null;
                }

                tpl = loader.asset;
                // A failed load is logged with the controller's source key, or <dynamic> without a
                // controller, and the build ends with no object.
                if (!tpl)
                {
                    var key = _bullet.controller != null ? _bullet.controller.sourceKey : "<dynamic>";
                    pure.utils.debug.GlobalLogger.Error($"Bullet [{key}] render {_asset} lost");
                    yield break;
                }
            }

            var obj = GameObjectPool.Get(tpl, LifeMode.SceneLife);
            _bullet.name = tpl.name;
            _transform = obj.transform;
            _fx = obj.GetComponentInChildren<FxBulletPrefab_Dll>();
            var parent = _bullet.enirorment.space;
            // The object is parented under the environment space without keeping its world
            // position, and the cached position is then applied in world space below.
            _transform.SetParent(parent, false);
            if (_bullet.enirorment.forceLayer)
            {
                GameObjectUtils.SetLayerRecusive(_transform, _bullet.enirorment.layer);
            }

            gameObject = obj;
            _transform.position = _position;
            _transform.rotation = _rotate;
            _transform.localScale = _scale;
            // Modifier components are collected once from the prefab instance and run every tick
            // in update_modifier.
            _modifiers = obj.GetComponentsInChildren<IBulletRenderModifier>();
            GameObjectUtils.SetActive(gameObject, _visible);
        }

        bool _built = false;

        /// <summary>
        /// Plays at most once, after the bullet is playing and the object exists; until then, build
        /// shows or hides the object only by _visible.
        /// </summary>
        private void try_play()
        {
            if (!_bullet.playing)
            {
                return;
            }

            if (!gameObject)
            {
                return;
            }
            if (_played)
            {
                return;
            }

            _played = true;
            update_transform();
            GameObjectUtils.SetActive(gameObject, true);
            if (_fx)
            {
                update_timescale();
                _fx.Play();
            }
        }

        bool _exited = false;

        private Quaternion update_orient(Quaternion rot)
        {
            // supportAngle 0 leaves the yaw free; otherwise the yaw goes through
            // VectorMath.LimitAngle with supportAngle and angleOffset.
            if (supportAngle != 0)
            {
                var euler = rot.eulerAngles;
                euler.y = pure.utils.mathTools.VectorMath.LimitAngle(euler.y, supportAngle, angleOffset);
                rot = Quaternion.Euler(euler);
            }

            if (rot.eulerAngles == Vector3.zero)
            {
                rot = Quaternion.identity;
            }

            return rot;
        }

        private void update_transform()
        {
            if (!_transform)
            {
                return;
            }

            if (_position != _bullet.position)
            {
                _position = _bullet.position;
                _transform.position = _position;
            }

            Quaternion visRotate = update_orient(_bullet.rotate);
            // faceCamera rewrites the rotation every tick because the camera can turn while the
            // bullet does not; the result is the camera rotation applied on top of the bullet's.
            if (_rotate != visRotate || faceCamera)
            {
                _rotate = visRotate;
                Quaternion rot = _rotate;
                if (faceCamera)
                {
                    rot = SceneCenter.cameraRotate * rot;
                }

                _transform.rotation = rot;
            }

            var visScale = Vector3.one * _bullet.scale;
            if (mirror)
            {
                // Mirroring flips the z scale when forward, rotated by the bullet's yaw through
                // VectorMath.Rotate, lies within half of mirrorSector of Vector3.left (within 45
                // degrees for a sector of 90); local scale is reset to one first, and the flipped
                // scale is then converted through worldToLocalMatrix.
                var rot = Mathf.Repeat(_bullet.rotate.eulerAngles.y, 360);
                if (Vector3.Angle(Vector3.left, VectorMath.Rotate(Vector3.forward, rot)) < mirrorSector * 0.5f)
                {
                    visScale.z *= -1;
                    _transform.localScale = Vector3.one;
                    _scale = Vector3.one;
                    visScale = _transform.worldToLocalMatrix.MultiplyVector(visScale);
                }
            }

            if (_scale != visScale)
            {
                _scale = visScale;
                _transform.localScale = visScale;
            }
        }

        private void update_timescale()
        {
            if (!_fx)
            {
                return;
            }

            float scale = _bullet.timeScale.GetScale(_bullet.timeScaleType);
            // The time scale is pushed to the effect only when it differs by more than 0.0001,
            // which avoids a set call every tick.
            if (System.Math.Abs(scale - _fx.timeScale) > 0.0001f)
            {
                _fx.SetTimeScale(scale);
            }
        }

        private void update_visible()
        {
            if (_visible != _bullet.visible)
            {
                _visible = _bullet.visible;
                if (gameObject)
                {
                    GameObjectUtils.SetActive(gameObject, this._visible);
                }
            }
        }

        private bool processing()
        {
            // Advances the build by one step and returns true while steps remain.
            if (_building != null && !_building.MoveNext())
            {
                _building = null;
            }

            return _building != null;
        }

        void ITicker.Tick(double now)
        {
            // After Exit every tick only repeats cleanup, so a build still in progress is never
            // resumed and cannot take a pooled object late.
            if (_exited)
            {
                do_exit();
                return;
            }

            if (!_built)
            {
                _built = true;
                _building = build();
            }

            if (processing())
            {
                return;
            }

            if (!_transform)
            {
                return;
            }

            // The transform is synced before try_play so the effect starts at the current
            // position.
            update_transform();
            try_play();
            update_timescale();
            update_visible();
            update_modifier();
        }

        private void update_modifier()
        {
            if (!_transform)
            {
                return;
            }

            // Bullet-level modifiers, such as the bone link from Action_BulletLighten, run first,
            // then the ones found on the prefab.
            foreach (var modifier in _bullet.modifiers)
            {
                modifier.Modify(_bullet, _transform.gameObject);
            }

            if (_modifiers != null)
            {
                foreach (var modifier in _modifiers)
                {
                    modifier.Modify(_bullet, _transform.gameObject);
                }
            }
        }

        private void do_exit()
        {
            if (_fx)
            {
                // The time scale is reset to 1 before the object goes back to the pool.
                _fx.SetTimeScale(1);
                _fx.Stop();
            }

            if (gameObject)
            {
                GameObjectPool.Back(gameObject);
            }

            // References are cleared so that a repeated do_exit does not return the object twice.
            gameObject = null;
            this._transform = null;
            this._fx = null;
        }

        void IAuxiliary.Exit()
        {
            _exited = true;
            do_exit();
        }
    }

}
