/*
 * Runs the entity to its current target along a navigation path and succeeds when it arrives, when
 * no path is found, or when the current target changes. Start checks for arrival, sets the run
 * animation and calls find_path. find_path asks the nav scene for a list of path segments, shares
 * them with the task at the top of HostTaskManager and starts the first one. Each Tick advances
 * the active runner; when that runner is done, process_next starts the next segment, which is a
 * tween jump for segments with a jump id and a waypoint runner otherwise, until none remain.
 */
#region using

using game.ai.auxliliary;
using game.ai.entity;
using game.ai.runner;
using game.mono.data;
using game.physic;
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.stateMachine.machine;
using pure.ticker;
using pure.utils.animation;
using game.mono.range;
using pure.stateMachine;
using UnityEngine;

#endregion

namespace game.ai.machine
{
    public class HostAct_MoveToTarget : CpxAction
    {
        #region nested types

        private sealed class Context : RpxContext
        {
            #region fields

            #region iFields

            /// <summary>
            /// Runner for the segment being walked; it is exited and replaced at every segment
            /// change.
            /// </summary>
            private IRunner _runner;

            private readonly SpeedSource _source = new SpeedSource();

            #endregion

            #region dataFields

            /// <summary>
            /// Task whose paths field mirrors _path while this action holds it; it is detached
            /// before a new path is set.
            /// </summary>
            private HostTask _task;

            /// <summary>
            /// Index of the next segment to start, not the one in progress; process_next
            /// post-increments it.
            /// </summary>
            private int _currentIndex;

            private NavCppPath[] _path;

            private IModelEntity _target;

            private IModelEntity _model;

            #endregion

            #endregion

            #region methods

            #region init

            /// <summary>
            /// Expects the model to have a current target, because the arrival check and the path
            /// search both read it. A target that is already reached only turns the model to face
            /// it.
            /// </summary>
            internal void Start(IModelEntity model, double now)
            {
                _model = model;
                _target = model.targets.Get(TargetType.Current);

                //怎么回事... 已经在终点的位置了...
                if (is_arrive())
                {
                    model.LookAt(_target);
                    status = CompStatus.COMPLETE;
                    return;
                }


                AnimatorSetJob job = new AnimatorSetJob();
                job.SetInt(model, AnimatorType.Block, 0);
                job = new AnimatorSetJob();
                job.SetBool(model, AnimatorType.IsRunning, true);

                _source.origin = model.speed;
                _source.entity = model;

                status = CompStatus.RUNING;
                find_path(now);
            }

            private void find_path(double now)
            {
                var destiny = get_position();
                PathFindContext context = new PathFindContext
                {
                    source = _model.position,
                    destiny = destiny,
                    radius = _model.radius,
                    loopAdd = _model.data.pathFindLoopAdd,
                };
                // A search that is not flagged DONE, or one that yields no segments, ends the
                // action with SUCCESS rather than FAILURE.
                PathFoundResult result = _model.navScene.FindPath(context, out var pths);
                if ((result & PathFoundResult.Success) == 0
                    || pths.Length == 0)
                {
                    status = CompStatus.COMPLETE;
                    return;
                }

                set_path(pths);

                process_next(now);
            }

            /// <summary>
            /// Detaches the previous task first so it no longer points at old paths. Peek may
            /// return null, and then only the local copy is kept.
            /// </summary>
            private void set_path(NavCppPath[] os)
            {
                clear_task();
                _task = HostTaskManager.Peek();
                if (_task != null)
                {
                    _task.paths = os;
                }

                _path = os;
            }

            /// <summary>
            /// Prefers the side position attached to the target and falls back to the target's own
            /// position; is_arrive makes the same choice.
            /// </summary>
            private Vector3 get_position()
            {
                var atp = _target.GetAttach<IAuxSidePosition>();
                return atp != null ? atp.position : _target.position;
            }

            /// <summary>
            /// With a side position, arrival means being within 0.1 of it. Otherwise the target's
            /// nearby range decides, and a target without nearby data is never reached by this
            /// check.
            /// </summary>
            private bool is_arrive()
            {
                var atp = _target.GetAttach<IAuxSidePosition>();
                if (atp != null)
                {
                    return (atp.position - _model.position).magnitude < 0.1f;
                }

                var nd = _target.nearbyData;
                return nd != null && nd.range.InRange(_model.position, _target.position);
            }

            #endregion

            #region run

            internal void Tick(double now)
            {
                if (status != CompStatus.RUNING)
                    return;

                // If the current target has been switched to another entity, this move is
                // abandoned with SUCCESS.
                if (_model.targets.Get(TargetType.Current) != _target)
                {
                    status = CompStatus.COMPLETE;
                    return;
                }
                if (_runner != null)
                {
                    // The speed is refreshed before every runner tick, so changes to the model
                    // speed apply in the middle of a segment.
                    _source.origin = _model.speed;
                    _runner.Tick(now);
                    if (_runner.Done)
                    {
                        process_next(now);
                    }
                }
                // Arrival is checked on every tick, so the run can end before the last segment has
                // been walked.
                if (is_arrive())
                {
                    on_arrive();
                }
            }

            /// <summary>
            /// For example, with three segments the call from find_path starts index 0, later calls
            /// start indices 1 and 2, and the fourth call finds no segment left and arrives.
            /// </summary>
            private void process_next(double now)
            {
                clear_runner();
                if (_currentIndex < _path.Length)
                {
                    NavCppPath p = _path[_currentIndex++];
                    if (p.jumpId != -1)
                    {
                        var jr = TweenJumpRunner.Get();
                        jr.Set(_model, p);
                        _runner = jr;
                        jr.Enter();
                    }
                    else
                    {
                        _source.entity = _model;
                        var m3 = MoveRunner_Path3D.Get();
                        // The waypoint runner is told not to update the animation; Start has
                        // already set the running flag.
                        m3.updateAnim = false;
                        m3.Set(_model, _source);
                        m3.Preset(p.GetWaypoints(), now, 0);
                        m3.Enter();
                        _runner = m3;
                    }


                    // The new runner gets one tick at the current time, so movement begins in the
                    // same update.
                    if (_runner != null)
                    {
                        _runner.Tick(now);
                    }
                    return;
                }

                on_arrive();
            }

            private void on_arrive()
            {
                status = CompStatus.COMPLETE;
            }

            private void clear_runner()
            {
                if (_runner != null)
                {
                    _runner.Exit();
                    _runner = null;
                }
            }

            private void clear_task()
            {
                if (_task != null)
                {
                    _task.paths = null;
                    _task = null;
                }
            }

            /// <summary>
            /// Exits the runner, detaches the task, resets the segment index to zero and drops the
            /// path, target and model references.
            /// </summary>
            protected override void Clean()
            {
                clear_runner();
                clear_task();
                _currentIndex = 0;
                _path = null;

                _source.Reset();
                _target = null;
                _model = null;
            }

            #endregion

            #endregion
        }

        #endregion

        #region fields

        public float threshold;

        #endregion

        #region methods

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            base.GetContext<Context>(input)
                .Start(input.GetEntity<IModelEntity>(), input.now);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            Context context = base.GetContext<Context>(input);
            context.Tick(input.now);
            return context.status.Get();
        }

        #endregion
        public int notifyCommand = -1;
    }
}
