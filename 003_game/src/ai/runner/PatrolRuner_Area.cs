/*
 * Drives an entity on repeated random patrol legs, either to random points inside an event area or
 * to random points in a circle around a center. Enter creates a path-finding coroutine that Tick
 * steps once per call. When the search finishes, its waypoints go to a pooled MoveRunner_RVO,
 * which Tick then advances. When that leg ends, a new search starts, or Done is raised if isOnce
 * is set. If the entity stands still for over a second, check_block starts a fresh search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using game.ai.entity;
using game.physic;
using pure.ticker;
using pure.utils.tween.calc;
using UnityEngine;
using game.mono.area;
using game.mono.data;
using game.mono.mono;

namespace game.ai.runner
{
    public class PatrolRuner_Area : IRunner
    {
        /// <summary>
        /// When true, the runner finishes after the first completed leg instead of picking a new
        /// destination.
        /// </summary>
        public bool     isOnce;
        private IModelEntity      _entity;
        private ISpeedSource      _speedSource;
        /// <summary>
        /// Passed to the path finder's SetExcluds on every search.
        /// </summary>
        private IList<NavSwitcher_Dll>  _excludes;
        private PatrolMode        _mode;
        private EventArea_Dll     _data;
        private float             _patrolRadius;
        private Vector3           _center;
        private MoveRunner_RVO    _runner;

        /// <summary>
        /// Time the entity was last seen moving; check_block compares it with now.
        /// </summary>
        private double _block_time = 0;
        /// <summary>
        /// Time the latest search started, so a stuck check cannot fire again within a second of a
        /// search.
        /// </summary>
        private double _find_time  = 0;

        /// <summary>
        /// Pending search coroutine; while it is non-null, Tick only steps it and skips the block
        /// check and movement.
        /// </summary>
        private IEnumerator       _finding;

        
        public static PatrolRuner_Area Get()
        {
            return RunnerPool<PatrolRuner_Area>.Get();
        }


        public bool      Done { get; private set; }

        public void      Pause()
        {
            if (_runner != null) {
                _runner.Pause();
            }
        }


        public void      Resume()
        {
            if (_runner != null)
            {
                _runner.Resume();
            }
        }

        /// <summary>
        /// Set and one Preset overload must be called before Enter; each returns this for chaining.
        /// </summary>
        public PatrolRuner_Area Set(IModelEntity entity, ISpeedSource speedSource)
        {
            _entity      = entity;
            _speedSource = speedSource;
            return this;
        }

        public PatrolRuner_Area Preset(EventArea_Dll path)
        {
            _data        = path;
            _mode        = PatrolMode.EventArea;
            return this;
        }

        public PatrolRuner_Area Preset(float radius, Vector3 center)
        {
            _mode        = PatrolMode.Round;
            _patrolRadius = radius;
            _center      = center;
            return this;
        }
        

        public PatrolRuner_Area SetExclude(IList<NavSwitcher_Dll> excludes)
        {
            _excludes   = excludes;
            return this;
        }
        

        /// <summary>
        /// The coroutine is only created here; its first step, and so the actual search, runs on
        /// the next Tick.
        /// </summary>
        public void Enter()
        {
            Done        = false;
            _finding    = change_path(SystemTime.GetTime());
        }

        /// <summary>
        /// A move counts when velocity times frame delta has squared length above 0.0001, a step
        /// longer than 0.01. Otherwise IsRunning stays on for 0.3 s after the last move. The result
        /// is true once the entity has been still for over 1 s and the last search is over 1 s old,
        /// e.g. last move at 10.0, last search at 9.5, now 11.2.
        /// </summary>
        private bool check_block(double now)
        {
            if ((_entity.velocity * SystemTime.GetDelta()).sqrMagnitude > 0.0001f)
            {
                _block_time = now;
                set_running_animator(true);
                return false;
            }
            set_running_animator(now - _block_time < 0.3f);
            return now - _block_time > 1.0f && now - _find_time > 1.0f;
        }

        private void set_running_animator(bool val)
        {
            if (_entity == null)
            {
                return;
            }

            AnimatorSetJob job = default;
            job.SetBool(_entity, pure.utils.animation.AnimatorType.IsRunning, val);
        }

        /// <summary>
        /// The current mover is dropped before searching, so the entity has no mover until the new
        /// path arrives; a missing nav scene throws.
        /// </summary>
        private IEnumerator change_path(double now)
        {
            _find_time = now;
            remove_runner();
            var scene = _entity.navScene;
            if (scene == null)
            {
                throw new Exception("nav scene not found");
            }
            using (AsyncPath path = default)
            {
                AsyncPath.Handler result = path.finder.SetExcluds(_excludes)
                                               .Find(_entity, get_random_destiny(scene));
                // Yields once per Tick until the asynchronous search reports completion.
                while (!result.isDone) { yield return null; }

                // After an error there is no mover, so a retry can only come from check_block once
                // the entity has stood still for over a second.
                if (result.error)
                {
                    result.Log();
                    yield break;
                }
                // Only the first returned path's waypoints are used.
                Vector3[] pathWay = result.path[0].GetWaypoints();
                _runner = MoveRunner_RVO.Get();
                // Animation is left off in the mover because this runner sets IsRunning itself in
                // check_block.
                _runner.updateAnim    = false;
                _runner.blockAtEnd    = false;
                _runner.Set(_entity, _speedSource);
                _runner.Preset(pathWay, _entity.time.time, 0);
                _runner.Enter();
                // Tick also clears _finding when MoveNext returns false; clearing it here covers
                // the success path.
                _finding = null;   
            }
            
        }
        
        

        public void Tick(double now)
        {
            if (_finding != null)
            { 
                bool bf = _finding.MoveNext();
                if (!bf)
                {
                    _finding = null;    
                }
            }

            // While a search is pending, nothing else happens this tick.
            if (_finding != null) { return; }
            
            // The block check runs before the mover is advanced, so a stuck entity gets a new
            // destination instead of pushing on.
            if (check_block(now)) 
            {
                _finding = change_path(now);
                return;
            }
            

            if (_runner != null)
            {
                _runner.Tick(now);
                if (_runner.Done)
                {
                    if (isOnce)
                    {
                        remove_runner();
                        Done = true;
                    }
                    else
                    {
                        _finding = change_path(now);
                    }
                }
            }
        }

        

        
        private void remove_runner()
        {
            if (_runner != null)
            {
                _runner.Exit();
                _runner = null;
            }
        }

        /// <summary>
        /// Mode, radius, center and excludes are kept; the next Preset and SetExclude overwrite
        /// them.
        /// </summary>
        public void Exit()
        {
            _finding        = null;
            remove_runner();
            _entity         = null;
            _data           = null;
            RunnerPool<PatrolRuner_Area>.Release(this);
        }

        #region PathWay

        /// <summary>
        /// In round mode the angle is 2π times one random value and the distance is the radius
        /// times another, projected onto the scene surface. For example, radius 10 and randoms 0.25
        /// then 0.5 give angle π/2, direction (0,0,1) and the point center + (0,0,5).
        /// </summary>
        private Vector3 get_random_destiny(IPhysicScene sc)
        {
            
            if (_mode == PatrolMode.EventArea)
            {
                return _data.GetRandomPosition(_entity.randomSeed);            
            }
            
            else
            {
                float rad = Mathf.PI * 2 * _entity.nextRandom;
                Vector3 next = new Vector3(Mathf.Cos(rad), 0, Mathf.Sin(rad));
                next         = next.normalized * (_patrolRadius * _entity.nextRandom);
                next        += _center;
                next         = sc.GetSurface(next);
                return next;
                
            }
            
        }
        #endregion
        
    }
}
