/*
 * Moves the entity straight toward a blackboard destination, with one push through the navigation
 * scene per update, and succeeds once it arrives, is blocked or has no destination. Start reads
 * the model and the destination, sets the run animation and turns the model to face the
 * destination. Each OnUpdate then calls advance, which turns speed times elapsed time into a step
 * and asks the nav scene to push the model along. Any failed step ends the action through
 * on_complete, which also resets the move-mode parameter.
 */
using game.ai.auxliliary;
using game.ai.entity;
using game.physic;
using pure.stateMachine.machine;
using UnityEngine;

using pure.behavior;
using pure.database.tree;
using pure.ticker;
using pure.utils.animation;
namespace game.ai.machine
{
    public sealed class HostAct_MovePushPath : CpxAction
    {
        private sealed class Context : RpxContext
        {
            #region fields

            /// <summary>
            /// Speed source whose origin is refreshed from the model speed before every step;
            /// advance multiplies its Calculate result by the elapsed time to get a step length.
            /// </summary>
            private readonly SpeedSource _source = new SpeedSource();

            private IRunner _runner;
            /// <summary>
            /// Time of the last accepted step, which elapsed time is measured from; it only moves
            /// forward when a step is actually taken.
            /// </summary>
            private double _prevtime;

            private Vector3 _destiny;

            private IModelEntity _model;

            #endregion

            #region methods
            internal void Start(CpxInput input)
            {
                _model = input.GetEntity<IModelEntity>();
                _source.origin = _model.speed;
                _source.entity = _model;
                _prevtime = input.now;
                status = CompStatus.RUNING;
                // Without a destination on the blackboard the action completes at once instead of
                // running.
                if (input.blackboard.TryGet(AIMachineParameter.BB_DESTINY, out this._destiny))
                {
                    // Each animator setting uses its own job: the first clears the block index and
                    // the second sets the running flag.
                    AnimatorSetJob job = new AnimatorSetJob();
                    job.SetInt(_model, AnimatorType.Block, 0);
                    job = new AnimatorSetJob();
                    job.SetBool(_model, AnimatorType.IsRunning, true);
                    _model.LookAt(this._destiny);
                }
                else
                {
                    on_complete(input);
                }
            }

            private void on_complete(CpxInput input)
            {
                input.GetParam().Reset(AIMachineParameter.MOVE_MODE);
                status = CompStatus.COMPLETE;
            }

            internal void OnUpdate(CpxInput input)
            {
                if (status != CompStatus.RUNING)
                {
                    return;
                }

                bool result = advance(input.now);
                
                if (!result)
                {
                    on_complete(input);
                }
            }

            /// <summary>
            /// Returns false to end the action when there is no nav scene, the step is under 0.01,
            /// the model is within 0.5 of the destination, or the push fails or leaves the model
            /// where it was. For example, speed 4 and 1 elapsed give a step of 4; with 3 left, the
            /// step is clamped to 3 so it does not overshoot.
            /// </summary>
            private bool advance(double now)
            {
                IPhysicScene nav = _model.navScene;
                if(nav == null)
                {
                    return false;
                }
                Vector3 curpos = _model.position;
                Vector3 delta = _destiny - curpos;
                _source.origin = this._model.speed;
                float dis = _source.Calculate() * (float)(now - _prevtime);
                if (dis > delta.magnitude)
                {
                    dis = delta.magnitude;
                }
                if (dis < 0.01f)
                {
                    return false;
                }
                // Set only after the early returns, once the step is known to be long enough.
                this._prevtime = now;
                Vector3 result;
                if (delta.magnitude > 0.5f && nav.TryPush(curpos, delta.normalized, _model.radius, dis, out result)
                    && result != this._model.position)
                {
                    _model.MoveTo(result);
                    return true;
                }
                return false;
            }

            private void clear_runner()
            {
                if (_runner != null)
                {
                    _runner.Exit();
                    _runner = null;
                }
            }

            /// <summary>
            /// Exits any runner, marks the context done, resets the speed source and drops the
            /// model reference.
            /// </summary>
            protected override void Clean()
            {
                clear_runner();
                status = CompStatus.COMPLETE;
                _source.Reset();
                _model = null;
            }

            #endregion
        }

        public int notifyCommand;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            base.GetContext<Context>(input).Start(input);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            Context context = base.GetContext<Context>(input);
            context.OnUpdate(input);
            return context.status.Get();
        }
    }
}
