/*
 * Sets one animator parameter on the character once at start through AnimatorSetJob, then reports
 * success on the first update.
 */
using UnityEngine;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using game.ai.entity;

namespace game.ai.machine
{
    public class AIAct_SetAnimator : CpxAction
    {
        /// <summary>
        /// Passed to the job as given, together with the parameter type and a float value for it.
        /// </summary>
        public int anim;
        public AnimatorControllerParameterType type;
        public float value;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<RpxZero>(input);
            // Status is CompStatus.COMPLETE rather than Running, and OnUpdate always returns
            // Success.
            ctx.status = CompStatus.COMPLETE;

            var job = new AnimatorSetJob();
            job.Call(model, anim, type, value);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
