/*
 * Turns an arrow on the entity's model toward the next waypoint of a path to the current guide
 * destination. One coroutine loads the arrow prefab. A second coroutine runs an async path search,
 * and that path's next point becomes the arrow target. Tick advances whichever coroutine is active
 * and does nothing else until it finishes. A new search starts only once the retry interval has
 * passed, the entity has moved far enough and the last next point falls outside the sector that
 * VectorMath.InSector tests. The arrow shows only while a next point exists and the entity is
 * running.
 */
using System;
using game.ai.entity;
using game.ai.machine;
using game.ai.runner;
using game.mono.range;
using pure.assetdb;
using pure.physic;
using pure.stateMachine;
using pure.ticker;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;

using Component = UnityEngine.Component;
namespace game.ai.auxliliary {

    public class Aux_GuideArrow : IAuxInternalTick {
        
        private readonly string _prefab;
        /// <summary>
        /// Retry limits read by require_newpath: _threshold is the minimum distance moved since the
        /// last search, _angle is the sector width and _interval is the minimum time between
        /// searches.
        /// </summary>
        private readonly float _threshold;
        private readonly float _angle;
        private readonly float _interval;
        
        
        private GameObject _obj;
        private Transform _transform;
        private System.Collections.IEnumerator _loadproc;
        private System.Collections.IEnumerator _findproc;

        /// <summary>
        /// _destiny is the guide location being searched for. _prevtime is the time the last search
        /// started, _prevpos is the position when a search last succeeded, and _next is the point
        /// the arrow turns toward.
        /// </summary>
        private Vector3 _destiny;
        private bool _hasnext;
        private Vector3 _next;
        private Vector3 _prevpos;
        private double _prevtime;

        //** io
        private IModelEntity _entity;
        /// <summary>
        /// Smoothed yaw applied to the arrow, eased toward the target angle each tick.
        /// </summary>
        private float _orient;
        private bool _exit;
        

        public Aux_GuideArrow (string prefab, float interval, float threshold, float angle) {
            _prefab = prefab;
            _interval = interval;
            _threshold = threshold;
            _angle = angle;
        }

        void IAuxiliary.SetEntity (IEntity entity) {
            _entity = entity as IModelEntity;
            if (null == _entity) {
                throw new Exception(entity + " must be typeof IModelEntity");
            }
            _prevpos = _entity.position;
        }

        public void Enter () {
            _loadproc = load_process();
        }

        void ITicker.Tick (double now) {
            if (_exit) {
                do_exit();
                return;
            }
            // Loading blocks everything else; once its coroutine finishes, path work can begin in
            // the same tick.
            if (null != _loadproc && !_loadproc.MoveNext()) {
                _loadproc = null;
            }
            if (null != _loadproc) {
                return;
            }
            if (null != _findproc && !_findproc.MoveNext()) {
                _findproc = null;
            }
            if (null != _findproc) {
                return;
            }
            try_findpath(now);

            if (!_obj) {
                return;
            }

            if (_hasnext && _entity.movement == Movement.Run){
                GameObjectUtils.SetActive(_obj, true);
                Vector3 offset = _next - _entity.position;
                // Within 0.1 units of the waypoint (squared distance 0.01) the direction is
                // unreliable, so the previous orientation is kept.
                if (offset.sqrMagnitude < 0.01) {
                    return;
                }
                float orient = VectorMath.CalcOrientation(offset);
                // The yaw moves 10% of the way to the new angle each tick, so turns are eased.
                _orient = Mathf.LerpAngle(_orient, orient, 0.1f);
                _transform.eulerAngles =new Vector3(0, _orient, 0);
            } else {
                GameObjectUtils.SetActive(_obj, false);
            }
            
        }

        private System.Collections.IEnumerator load_process () {
            PrefabLoader loader = new PrefabLoader();
            System.Collections.IEnumerator e = loader.Load(_prefab, AssetLife.SceneLife);
            while (e.MoveNext()) {
                yield return null;
            }
            if (!loader.prefab) {
                throw new Exception("Guide arrow prefab lost");
            }
            GameObject prefab = loader.prefab;
            _obj = GameObjectPool.Get(prefab, LifeMode.SceneLife);
            _transform = _obj.transform;
            _obj.name = "__GUIDE_ARROW__";
            GameObject mod;
            // Waits until the entity's RendererCore supplies a model, then parents the arrow under
            // it in a hidden state; Tick shows it later.
            while (true) {
                mod = _entity.GetAttach<RendererCore>()?.model;
                if (mod) {
                    if (mod != null) {
                        break;
                    }
                }
                yield return null;
            }
            _obj.transform.SetParent(mod.transform, false);
            GameObjectUtils.SetActive(_obj, false);
            _loadproc = null;
        }

        private void try_findpath (double now) {
            if (!_obj) {
                return;
            }
            Vector3 last;
            if (!PathGuideManager.TryFindLocation(GuideType.Direction, out last)) {
                _hasnext = false;
                GameObjectUtils.SetActive(_obj, false);
                return;
            }
            
            // A new destination resets _prevpos to zero, so the entity normally counts as having
            // moved, and a search can start once the interval allows.
            if (last != _destiny) {
                _destiny = last;
                _prevpos = Vector3.zero;
            }
            
            if (null != _findproc) {
                return;
            }
            if (!require_newpath(_entity.position, now)) {
                return;
            }
            _findproc = findpath_process(now);
        }

        /// <summary>
        /// Example: with _threshold 2, a move of 1.5 units since the last search gives a squared
        /// distance of 2.25, which is below 4, so no search starts.
        /// </summary>
        private bool require_newpath (Vector3 curr, double now) {
            if (curr == _prevpos ) {
                return false;
            }
            if (now - _prevtime < _interval) {
                return false;
            }
            if ((curr - _prevpos).sqrMagnitude < _threshold.Sqr()) {
                return false;
            }
            float direct = VectorMath.CalcOrientation(curr - _prevpos);
            return !VectorMath.InSector(_next, ref curr, direct, _angle, 100);
        }

        private System.Collections.IEnumerator findpath_process (double now) {
            using (AsyncPath wrap = new AsyncPath()) {
                _prevtime = now;
                Vector3 curr = _entity.position;
                // The position is captured before the search, so the next point is taken relative
                // to where the entity stood when the search began.
                AsyncPath.Handler handler = wrap.finder.Find(_entity, _destiny);
                while (!handler.isDone) {
                    yield return null;
                }
                
                // On an error or an empty path, the previous _next and _hasnext stay in effect.
                if (handler.error) {
                    yield break;
                }

                NavCppPath[] path = handler.path;
                if (0 == path.Length) {
                    yield break;
                }

                Vector3 next;
                if (path[0].GetNextPoint(curr, out next)) {
                    _next = next;
                    _prevpos = _entity.position;
                    _hasnext = true;
                }
            }
        }

        private void do_exit () {
            if (_obj) {
                GameObjectPool.Back(_obj);
            }
            _obj = null;
        }

        void IAuxiliary.Exit () {
            _exit = true;
            do_exit();
        }
    }
}
