/*
 * Drives one entity after another moving entity by repeating path searches and handing each found
 * path to a PathRunner_Normal. Enter starts the find_path coroutine, and Tick steps it until it
 * finishes. After that, Tick checks arrival and starts a new search when the target has moved or
 * the entity has stood still. It also ticks the path runner and refreshes the speed mode at random
 * intervals. find_path removes the old runner first, so no runner moves the entity during a
 * search. The entity, target, calculator, arrival check and timing setters must be called before
 * Enter.
 */
using System;
using System.Collections;
using game.ai.auxliliary;
using game.ai.entity;
using pure.database.tree;
using pure.physic;
using pure.ticker;
using pure.utils.animation;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.runner
{
    public class ChaseRunner:IRunner
    {
        /// <summary>
        /// x and y bound the random delay before the next speed refresh. randomSpeedDistanceRange
        /// bounds the target distance in which a refresh may happen: above x and up to y.
        /// </summary>
        public Vector2 randomSpeedTimeRange = new Vector2(2f,3f);
        public Vector2 randomSpeedDistanceRange = new Vector2(2f,1000f);
        public bool debuging;
        public  static ChaseRunner Get()
        {
            return RunnerPool<ChaseRunner>.Get();
        }

        private IDestinyCaculator _dstCaculator;
        private IArriveDeterminat _arriveDeterminat;
        private IModelEntity _entity;
        private IModelEntity _target;
        private CompStatus _status;

        public ChaseRunner Set(IModelEntity entity, IModelEntity target)
        {
            _entity = entity;
            _target = target;
            return this;
        }

        public ChaseRunner SetDestinyCalculator(IDestinyCaculator calc)
        {
            _dstCaculator = calc;
            return this;
        }

        public ChaseRunner SetReachCheck(IArriveDeterminat val)
        {
            _arriveDeterminat = val;
            return this;
        }

        /// <summary>
        /// The threshold is stored squared so is_target_move can compare it with sqrMagnitude; a
        /// threshold of 2 becomes 4.
        /// </summary>
        public ChaseRunner Set(float interval,float threshold,bool retry)
        {
            _interval = interval;
            _sqr_threshold = threshold.Sqr();
            _retry = retry;
            return this;
        }
        public void Enter()
        {
            _findtime = -1;
            _blocktime = -1;
            _next_random_speed_time = -1;
            _anim_running = false;
            new AnimatorSetJob().SetInt(_entity,AnimatorType.DirMode,0);
            _finding=find_path(_entity.time.time,ChaseRetry.Start);
            _status = CompStatus.RUNING;
        }
        public void Tick(double now)
        {
            if (_status != CompStatus.RUNING)
            {
                return;;
            }

            // While a search is pending nothing else is checked, so the arrival test and the
            // runner wait for the new path.
            if (_finding!=null && _finding.MoveNext())
            {
                return;
            }

            if (_arriveDeterminat.IsArrive())
            {
                _status = CompStatus.COMPLETE;
                return;
            }
            
            if (try_another_path(now))
            {
                return;
            }

            if (_runner==null)
            {
                return;
            }
            _runner.Tick(now);
            
            // With retry set, a finished path starts another search toward the target instead of
            // completing.
            if (_runner.Done)
            {
                if (_retry)
                {
                    _finding=find_path(now,ChaseRetry.TargetMove);
                }
                else
                {
                    remove_runner();
                    _status = CompStatus.COMPLETE;
                }
                return;
            }
            if (isvalid_random_speed(now))
            {
                fetch_speedmode(now);
            }
        }

        /// <summary>
        /// With the default range, distance 1.5 gives no refresh and distance 5 gives one, once now
        /// reaches _next_random_speed_time.
        /// </summary>
        private bool isvalid_random_speed(double now)
        {
            if (now < _next_random_speed_time) return false;
            float dist = (_entity.position - _target.position).magnitude;
            return dist>randomSpeedDistanceRange.x && dist<=randomSpeedDistanceRange.y;
        }
        private bool is_target_move(double now)
        {
            // The target counts as moved only when it is at least the threshold away from its
            // position at the last search and more than _interval has passed since that search.
            if ((_target.position-_find_tgt).sqrMagnitude<_sqr_threshold)
            {
                return false;
            }
            return now - _findtime > _interval;
        }
        private bool check_block(double now)
        {
            // With this scale and limit, a speed above about 0.047 counts as moving; moving resets
            // the still timer.
            if ((_entity.velocity*0.06666667f).sqrMagnitude>0.00001f)
            {
                _blocktime = now;
                set_running_animator(true);
                return false;
            }
            
            if (_blocktime<0) _blocktime = now;
            
            // The running animation stays on for the first 0.3 of stillness. A new search is
            // requested after more than 1 of stillness, once _interval has passed since the last
            // search.
            set_running_animator(now - _blocktime < 0.3f);
            return now - _blocktime > 1  &&  now - _findtime > _interval; 
        }
        
        private bool try_another_path(double now)
        {
            var reason = ChaseRetry.None;
            // Target movement is checked first; when it triggers, check_block is skipped, so the
            // still timer and animation are not updated on that tick.
            if (is_target_move(now))
            {
                reason = ChaseRetry.TargetMove;
            }else if (check_block(now))
            {
                reason = ChaseRetry.BlockOut;
            }

            if (reason == ChaseRetry.None)
            {
                return false;
            }
            
            _finding=find_path(now,reason);
            return true;
        }
        private SpeedSource _speed=new SpeedSource();
        private PathRunner_Normal _runner;
        private IEnumerator _finding;
        private float _interval;
        private float _sqr_threshold;
        private bool _retry;
        private Vector3 _find_tgt;
        private double _blocktime;
        private double _findtime;
        private bool _anim_running;
        private double _next_random_speed_time;
        
        private IEnumerator find_path(double now,ChaseRetry reason)
        {
            // The old runner is removed before waiting, so no stale path moves the entity during
            // the search. The timers and stored target position restart so is_target_move and
            // check_block measure from this search.
            remove_runner();
            _findtime = now;
            _blocktime = now;
            _find_tgt = _target.position;
            Vector3 dst = _dstCaculator.Caculate(reason);

            using var finder = new AsyncPath();
            var handler = finder.finder.Find(_entity, dst);
            while (!handler.isDone)
            {
                yield return null;
            }

            // A failed search ends the chase instead of retrying.
            if (handler.error)
            {
                handler.Log();
                _status = CompStatus.COMPLETE;
                yield break;
            }
            
            fetch_speedmode(now);
            set_running_animator(true);
            new AnimatorSetJob().SetBool(_entity, AnimatorType.IsRunning, true);
            var path = handler.path;
            _runner = PathRunner_Normal.Get();
            switch (reason)
            {
                case ChaseRetry.None:
                case ChaseRetry.Start:
                case ChaseRetry.TargetMove:
                case ChaseRetry.BlockOut:
                    _runner.Set(_entity, _speed, path);
                    _runner.Enter();
                    // The arrival check gets the end point of the last part, and only when that
                    // part has points.
                    if (path.Length >0)
                    {
                        NavCppPath last = path[path.Length-1];
                        if (last.paths.Length>0)
                        {
                            _arriveDeterminat.PathDestiniy(last.Destiny());
                        }
                    }
                    // Clearing _finding lets Tick go past the search step from the next tick on.
                    _finding = null;
                    yield break;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
            }
        }

        private void remove_runner()
        {
            if (_runner!=null)
            {
                _runner.Exit();
                _runner = null;
            }
        }
        private void fetch_speedmode(double now)
        {
            _speed.entity = _entity;
            _entity.physic.TryGetSpeed(out var sp);
            _speed.origin = sp.speed;
            new AnimatorSetJob().SetInt(_entity, AnimatorType.SpeedMode, sp.speedMode);
            // Mathf.Lerp clamps nextRandom to 0..1. With the default 2..3 range and nextRandom
            // 0.5, the next refresh is due 2.5 after now.
            _next_random_speed_time = now + Mathf.Lerp(randomSpeedTimeRange.x, randomSpeedTimeRange.y, _entity.nextRandom);
        }
        private void set_running_animator(bool val)
        {
            if (_entity==null) return;
            // Jobs are sent only when the value changes; the direct IsRunning job in find_path
            // does not go through this cache.
            if (_anim_running==val)return;
            _anim_running = val;
            new AnimatorSetJob().SetBool(_entity, AnimatorType.IsRunning, val);
        }
        

        public IModelEntity GetTarget()
        {
            return _target;
        }
        public void Exit()
        {
            _dstCaculator = null;
            _arriveDeterminat = null;
            set_running_animator(false);
            remove_runner();
            _speed.Reset();
            _finding = null;
            RunnerPool<ChaseRunner>.Release(this);
        }

        public bool Done => _status == CompStatus.COMPLETE;
        public void Pause()
        {
            if(_runner!=null) _runner.Pause();
        }

        public void Resume()
        {
            if(_runner!=null) _runner.Resume();
        }
    }
}
