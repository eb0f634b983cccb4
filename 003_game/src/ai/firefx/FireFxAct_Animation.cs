/*
 * Tree action that plays an animation or sets an animator parameter on the host, the preset target
 * or the current target, either on the full body or on one bone's part. It then sets that target's
 * animator speed from the run's time scale. It succeeds at once when there is no target or the
 * duration is under 0.001, and otherwise stays running until the scaled duration has passed.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.utils.animation;
using pure.utils.timeScale;

namespace game.ai.firefx
{
    public sealed class FireFxAct_Animation : FirefxAction
    {
        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            var context = GetContext<Context>(input);
            context.startTime = input.now;
            context.passTime = 0;
            IModelEntity target;
            switch (animTarget)
            {
                case AnimatorTarget.Self:
                    target = input.host;
                    break;
                case AnimatorTarget.Target:
                    target = input.presetTarget;
                    break;
                case AnimatorTarget.CurrentTarget:
                    target = input.currentTarget;
                    break;
                default:
                    target = null;
                    break;
            }

            // A missing target, including one from an unknown animTarget, completes the node
            // without any animator call.
            if (target == null)
            {
                context.status = CompStatus.COMPLETE;
                return;
            }

            if (animPart == AnimatorPart.Body)
            {
                if (actionType == AnimatorActionType.Play)
                {
                    new AnimatorPlayJob().Call(target, anim);
                }
                else
                {
                    new AnimatorSetJob().Call(target, paramName, paramType, paramValue);
                }
            }
            else
            {
                if (actionType == AnimatorActionType.Play)
                {
                    new AnimatorPartPlayJob().Call(target, bone, anim);
                }
                else
                {
                    new AnimatorPartSetJob().Call(target, bone, paramName, paramType, paramValue);
                }
            }

            // Storing the scale type in the input makes the runner's per-tick speed update follow
            // it from now on; the speed is also applied here at once.
            input.timeScaleType = timeScaleType;
            var timeScale = input.GetTimeScale();
            var animSpeed = timeScale.GetScale(timeScaleType);
            new AnimatorSpeedJob().Call(target, animSpeed);
            // Example: a duration of 0.0005 completes immediately, while a duration of 0.5 keeps
            // the node running until TimeUp reports it.
            context.status = duration < 0.001f ? CompStatus.COMPLETE : CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            var context = GetContext<Context>(input);
            if (context.status == CompStatus.RUNING
                && input.TimeUp(timeScaleType, duration, ref context.startTime, ref context.passTime))
            {
                context.status = CompStatus.COMPLETE;
            }

            return context.status != CompStatus.COMPLETE ? BehaviorStatus.Running : BehaviorStatus.Success;
        }

        /// <summary>
        /// Per-run timing state, which TimeUp receives by reference; Clean zeroes it for the next
        /// run.
        /// </summary>
        private class Context : BTContext
        {
            internal double startTime;
            internal double passTime;

            protected override void Clean()
            {
                base.Clean();
                startTime = 0;
                passTime = 0;
            }
        }

        public float duration;
        public AnimatorActionType actionType;
        public int anim;
        public int paramName;
        public UnityEngine.AnimatorControllerParameterType paramType;
        public float paramValue;
        public AnimatorTarget animTarget;
        public AnimatorPart animPart;
        public string bone;
        public TimeScaleType timeScaleType;
    }
}
