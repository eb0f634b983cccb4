/*
 * Moves an entity along a fixed waypoint path with a pooled MoveRunner_RVO, one leg per mover.
 * Each leg uses either the raw waypoints or a 100-point Catmull-Rom sampling of them. When a leg
 * ends, Tick either raises Done (isOnce) or builds the next leg. In PathOneWay mode the entity is
 * snapped back to the path start each leg. Other modes flip forward, so legs alternate direction.
 * Set and Preset must come before Enter.
 */
using game.ai.entity;
using game.mono.area;
using game.mono.data;
using game.mono.mono;
using pure.physic;
using pure.stateMachine;
using pure.ticker;
using pure.utils.tween.calc;
using UnityEngine;

namespace game.ai.runner
{
    public class PatrolRuner_Path3D : IRunner
    {
        public bool isOnce;

        /// <summary>
        /// Chooses which direction GetWaypoint3D returns the path in.
        /// </summary>
        public bool forward = true;


        private IModelEntity      _entity;
        private ISpeedSource      _speedSource;
        private PathWayPoint_Dll  _data;
        private PatrolMode        _mode;
        private MoveRunner_RVO    _runner;

        public static PatrolRuner_Path3D Get()
        {
            return RunnerPool<PatrolRuner_Path3D>.Get();
        }

        public bool Done { get; private set; }


        public void Set(IModelEntity entity, ISpeedSource speedSource)
        {
            _entity      = entity;
            _speedSource = speedSource;
        }

        public void Preset(PathWayPoint_Dll  path, PatrolMode mode)
        {
            _data           = path;
            _mode           = mode;
        }

        public void Enter()
        {
            Done        = false;
            change_direction();
        }

        /// <summary>
        /// One interpolator is reused for every leg; its waypoints are replaced each time.
        /// </summary>
        private PathInterpolator _interpolator = new PathInterpolator();
        
        /// <summary>
        /// Drops the current mover first and throws if the path has fewer than 2 waypoints.
        /// </summary>
        private void change_direction()
        {
            
            RemoveRunner();
            Vector3[] pathWay = _data.GetWaypoint3D(forward);
            
            if (pathWay.Length < 2)
            {
                throw new System.Exception("Patrol Path .length is < 2");
            }
            Vector3[] points;
            if (_data.type == pure.utils.tween.EasePathType.LINE)
            {
                points               = pathWay;                 
            }
            else
            {
                // Curved paths are sampled into 100 Catmull-Rom points at t = i/99, so the last
                // sample is at t = 1.
                points                   = new Vector3[100];   
                _interpolator.waypoints  = pathWay;
                _interpolator.pathType   = pure.utils.tween.EasePathType.CATMULLROM;
                for (int i = 0; i < 100; i++)
                {
                    points[i] = _interpolator.Interpolate((float) i / 99);
                }
            }
            
            // Snapping to the first point makes every one-way leg restart from the same end.
            if (_mode == PatrolMode.PathOneWay)
            {
                _entity.MoveTo(points[0]);
            }
            else
            {
                // Flipped after the waypoints were read, so it only affects the next leg.
                forward = !forward;    
            }
            _runner = MoveRunner_RVO.Get();
            

            // The mover is told not to drive the animator.
            _runner.updateAnim    = false;
            _runner.Set(_entity, _speedSource);
            _runner.Preset(points, _entity.time.time, 0);
            _runner.Enter();
            
            
        }

        /// <summary>
        /// Does nothing when no mover exists, which is the case before Enter and after an isOnce
        /// run has finished.
        /// </summary>
        public void Tick(double now)
        {
            if (_runner != null)
            {
                _runner.Tick(now);
                if (_runner.Done)
                {
                    if (isOnce)
                    {   
                        RemoveRunner();
                        Done = true;
                    }
                    else
                    {
                        change_direction();
                    }
                }    
            }
            
        }

        private void RemoveRunner()
        {
            if (_runner != null)
            {
                _runner.Exit();
                _runner = null;
            }
        }

        /// <summary>
        /// Resets forward and isOnce so a pooled instance starts fresh, then returns it to the
        /// pool.
        /// </summary>
        public void Exit()
        {
            RemoveRunner();
            _entity         = null;
            _data           = null;
            forward         = true;
            isOnce          = false;
            RunnerPool<PatrolRuner_Path3D>.Release(this);
        }

        public void Pause()
        {
            if (_runner != null) {
                _runner.Pause();
            }

        }

        public void Resume()
        {
            if (_runner != null) {
                _runner.Resume();
            }
        }
    }
}
