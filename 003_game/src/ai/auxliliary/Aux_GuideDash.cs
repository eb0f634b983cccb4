/*
 * Lays a trail of pooled markers along a path from the entity to the current guide destination. An
 * end marker sits at the destination, and mid markers are spaced about _distance apart, each
 * facing the marker beyond it. Tick advances an async path-search coroutine. When no search is
 * running, it checks whether the destination changed or the entity has strayed, and if so starts a
 * new search. Each finished search replaces every marker. All markers go back to the pool when no
 * guide location exists or on Exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using game.ai.entity;
using game.ai.machine;
using game.ai.runner;
using game.mono.range;
using game.physic;
using pure.stateMachine;
using pure.ticker;
using pure.utils.mathTools;
using pure.utils.memory;
using pure.physic;
using pure.utils.tween;
using pure.utils.tween.calc;
using UnityEngine;

namespace game.ai.auxliliary {

    public class Aux_GuideDash : IAuxInternalTick {
        
        private readonly GameObject _midePrefab;
        private readonly GameObject _endPrefab;
        /// <summary>
        /// _distance is the marker spacing. The retry values limit new searches by time since the
        /// last search, distance moved since the markers were drawn, and sector angle.
        /// </summary>
        private readonly float _distance;
        private readonly float _retryThreshold;
        private readonly float _retryAngle;
        private readonly float _retryInterval;
        
        // path finding
        private IEnumerator _findproc;
        private Vector3 _destiny;

        // dash
        private readonly PathInterpolator _interpolator = new PathInterpolator();
        private Vector3 _targetPos;
        private readonly List<land_mark> _marks = new List<land_mark>();
        
        //feedback
        private double _prevtime;
        /// <summary>
        /// Entity position when the markers were last drawn; the retry distance test measures from
        /// here.
        /// </summary>
        private Vector3 _moveBegin;
        
        // input / output
        private IModelEntity _entity;
        private bool _exit;
        

        public Aux_GuideDash (GameObject mid, GameObject end, float distance, float interval, float threshold, float angle) {
            _midePrefab = mid;
            _endPrefab = end;
            _distance = distance;
            _retryInterval = interval;
            _retryThreshold = threshold;
            _retryAngle = angle;
            _interpolator.pathType = EasePathType.LINE;

        }

        void IAuxiliary.SetEntity (IEntity entity) {
            _entity = entity as IModelEntity;
            if (null == _entity) {
                throw new Exception(entity + " must be typeof IModelEntity");
            }
            _targetPos = _entity.position;
        }

        public void Enter () { }

        void ITicker.Tick (double now) {
            if (_exit) {
                do_exit();
                return;
            }
            if (null != _findproc && !_findproc.MoveNext()) {
                _findproc = null;
            }
            if (null != _findproc) {
                return;
            }
            try_findpath(now);
        }

        /// <summary>
        /// Returns every marker to the pool; runs before each redraw and whenever the guide
        /// location is gone.
        /// </summary>
        private void clear_marks () {
            foreach (land_mark mark in _marks) {
                GameObjectPool.Back(mark.go);
            }
            _marks.Clear();
        }

        private void try_findpath (double now) {
            Vector3 last;
            if (!PathGuideManager.TryFindLocation(GuideType.Direction, out last)) {
                clear_marks();
                return;
            }
            
            bool changed = false;
            if (last != _destiny) {
                _destiny = last;
                _targetPos = Vector3.zero;
                changed = true;
            }
            
            if (null != _findproc) {
                return;
            }
            // A changed destination triggers a search at once, bypassing the interval and distance
            // limits.
            if (!changed && !require_newpath(now)) {
                return;
            }
            _findproc = findpath_process(now);
        }

        private bool require_newpath (double now) {
            if (now - _prevtime < _retryInterval) {
                return false;
            }
            var curr = _entity.position;
            
            if ((curr - _moveBegin).sqrMagnitude < _retryThreshold.Sqr()) {
                return false;
            }
            // Only the end marker is up when the path was shorter than two spacings: the sector
            // test needs two markers, so search again. No markers at all: search at once.
            if (_marks.Count == 1) {
                return true;
            }
            if (0 == _marks.Count) {
                return true;
            }
            // _marks[0] is the end marker and _marks[1] is the mid marker nearest it, because
            // draw_line adds markers from the far end back. The sector starts at _marks[1] and
            // points toward the end marker; if the entity lies outside it, a new search starts.
            var o = _marks[0].go.transform.position;
            var e = _marks[1].go.transform.position;
            float orientation = VectorMath.CalcOrientation(o - e);
            return !VectorMath.InSector(curr, ref e, orientation, _retryAngle, 100);
        }

        private IEnumerator findpath_process (double now) {
            using (AsyncPath cache = new AsyncPath()) {
                _prevtime = now;
                AsyncPath.Handler handler = cache.finder.Find(_entity, _destiny);
                while (!handler.isDone) {
                    yield return null;
                }

                if (handler.error) {
                    yield break;
                }
                NavCppPath[] path = (handler.path);
                if(0 == path.Length){
                    yield break;
                }
                draw_line(path[0]);
            }
        }

        private void draw_line (NavCppPath path) {
            clear_marks();
            _moveBegin = _entity.position;
            _interpolator.waypoints = path.GetWaypoints();
            // Example: a 10.5-unit path with _distance 2 gives count 5, so mid markers sit at
            // fractions 4/5, 3/5, 2/5 and 1/5 of the path, placed from the end back toward the
            // entity. When count is below 2, only the end marker at _destiny is placed.
            int count = (int) (_interpolator.totalDistance / _distance);
            GameObject head = GameObjectPool.Get(_endPrefab, LifeMode.SceneLife);
            GameObjectUtils.SetActive(head, true);
            head.transform.position = _destiny;
            _marks.Add(new land_mark {go = head});
           
            GameObject prev = head;
            for (int i = count - 1; i >= 1; i--) {
                var target = _interpolator.Interpolate((float) i / count);
                head = GameObjectPool.Get(_midePrefab, LifeMode.SceneLife);
                GameObjectUtils.SetActive(head, true);
                head.transform.position = target;
                _marks.Add(new land_mark {go = head});
                // Each mid marker faces the marker placed just before it, which lies further along
                // the path.
                head.transform.LookAt(prev.transform.position);
                prev = head;
                // After the loop, _targetPos holds the mid marker nearest the entity.
                _targetPos = target;
            }
        }

        private void do_exit () {
            clear_marks();
        }

        void IAuxiliary.Exit () {
            _exit = true;
            do_exit();
        }

        private struct land_mark {
            public GameObject go;
        }
    }
}
