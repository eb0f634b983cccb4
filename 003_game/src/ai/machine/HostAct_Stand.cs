/*
 * Keeps the entity standing idle and switches the idle animation variant at a fixed interval using
 * a weighted random choice. OnRead converts the configured weights into fractions once. OnStart
 * stops the run animation, resets the variant to 0 and records the time. Every OnUpdate calls
 * move_next and returns the RUNNING status set at start, so the node never finishes on its own.
 */
using game.ai.entity;
using pure.stateMachine.machine;

using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.utils.animation;

namespace game.ai.machine
{
    public sealed class HostAct_Stand : CpxAction
    {
        #region types

        /// <summary>
        /// Holds the time of the last variant switch for each run.
        /// </summary>
        private sealed class Context : RpxContext
        {
            #region fields

            internal double time;

            #endregion
        }

        #endregion

        #region fields

        #region inputFields

        public string notifyCommand;
        public float updateInterval;

        public int[] weights;
        private float[] _floatWeights;
        #endregion

        #endregion

        #region methods

        #region init

        /// <summary>
        /// Divides each weight by their total. For example, weights 1 and 3 sum to 4 and become
        /// 0.25 and 0.75.
        /// </summary>
        protected override void OnRead()
        {
            _floatWeights = new float[weights.Length];
            float sum = 0;
            for (int i = 0; i < weights.Length; i++)
            {
                sum += weights[i];
            }

            for (int i = 0; i < weights.Length; i++)
            {
                _floatWeights[i] = weights[i] / sum;
            }
        }

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            IModelEntity model = input.GetEntity<IModelEntity>();
            var context = base.GetContext<Context>(input);
            context.status = CompStatus.RUNING;
            
            AnimatorSetJob job = new AnimatorSetJob();
            job.SetBool(model, AnimatorType.IsRunning, false);

            job = new AnimatorSetJob();
            job.SetInt(model, AnimatorType.RandomMode, 0);
            
            context.time = input.now;
        }

        #endregion

        #region run

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var context = base.GetContext<Context>(input);
            move_next(context, input);
            return context.status.Get();
        }

        /// <summary>
        /// Does nothing until more than updateInterval has passed since the last switch. It then
        /// restarts the interval, draws nextRandom from the model and sets RandomMode to the first
        /// index whose cumulative fraction is above the draw. When no total is above it, the variant
        /// stays as it is, but the interval still restarts.
        /// </summary>
        private void move_next(Context ctx, CpxInput input)
        {
            if (_floatWeights.Length == 0)
            {
                return;
            }

            IModelEntity model = input.GetEntity<IModelEntity>();
            double now = input.now;
            if (now - ctx.time > updateInterval)
            {
                ctx.time = now;
                float nr = model.nextRandom;
                float acc = 0;
                for (int i = 0; i < _floatWeights.Length; i++)
                {
                    acc += _floatWeights[i];
                    if (nr < acc)
                    {
                        AnimatorSetJob job = new AnimatorSetJob();
                        job.SetInt(model, AnimatorType.RandomMode, i);
                        return;
                    }
                }
            }
        }
        #endregion

        #endregion
    }
}
