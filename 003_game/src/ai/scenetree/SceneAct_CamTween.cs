/*
 * Moves the camera's follow point from one target toward another with an eased tween. OnStart
 * resolves both positions, picks a point between them by percent, creates or reuses the shared
 * input.cameraTarget and starts the tween. OnUpdate passes each tween value to that point until
 * the tween ends, then sets the point exactly on the destination. In check mode nothing moves and
 * the step succeeds.
 */
using game.ai.entity;
using game.manager;
using pure.behavior;
using pure.database.tree;
using pure.utils.debug;
using pure.utils.tween;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_CamTween : SceneActBase
    {
        /// <summary>
        /// Holds the running tween and the point it drives. Stop and Clean both reset the tween and
        /// drop the point reference.
        /// </summary>
        private class Context : BTContext
        {
            internal readonly TweenStruct<Vector3> tween = new TweenStruct<Vector3>();
            internal CameraTarget camera;
            internal Vector3 dst;

            internal void MoveTo(Vector3 v)
            {
                if (camera != null)
                {
                    camera.MoveTo(v);
                }
            }

            internal void Stop(Vector3 v)
            {
                MoveTo(v);
                clear();
                status = CompStatus.COMPLETE;
            }


            private void clear()
            {
                tween.Reset();
                camera = null;
            }

            protected override void Clean()
            {
                base.Clean();
                clear();
            }
        }

        public TargetObject from;
        public TargetObject to;
        public float percent;
        public float duration;
        public EaseType ease;
        public bool startFromCurrent;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            // The status starts as Success, so each early exit below (check mode, no controller, a
            // target that cannot be resolved) ends the step without moving the camera.
            context.status = CompStatus.COMPLETE;

            if (input.mode == ProcessMode.Quick)
                return;

            var ctrl = SceneCenter.camCtrl;

            if (ctrl == null)
            {
                return;
            }

            Vector3 fromPosition;
            if (!from.TryGetPosition(input.host, out fromPosition))
            {
                GlobalLogger.Error(string.Format("from {0} is not target", from));
                return;
            }

            Vector3 toPosition;
            if (!to.TryGetPosition(input.host, out toPosition))
            {
                GlobalLogger.Error(string.Format("to {0} is not target", to));
                return;
            }

            // percent picks the destination on the line from one position to the other: 0 is the
            // from position, 1 is the to position and 0.5 is the midpoint.
            var dstPos = Vector3.Lerp(fromPosition, toPosition, percent);

            // The point is kept on input, so later tweens reuse the same follower until
            // SceneAct_CamRelease clears it.
            var target = input.cameraTarget;
            if (target == null)
            {
                target = new CameraTarget();
                input.cameraTarget = target;
            }

            // With startFromCurrent, the tween begins at the controller's current focus. Otherwise
            // the camera is first moved to the from position.
            if (startFromCurrent)
            {
                fromPosition = ctrl.focusPosition;
            }
            else
            {
                ctrl.MoveTo(fromPosition);
            }

            target.MoveTo(fromPosition);

            context.camera = target;
            context.dst = dstPos;

            context.status = CompStatus.RUNING;

            // A near-zero duration jumps straight to the destination and succeeds.
            if (duration <= 0.0001f || input.mode == ProcessMode.Quick)
            {
                context.Stop(dstPos);
                return;
            }


            context.tween
                .SetStartValue(fromPosition)
                .SetEndValue(dstPos)
                .SetDuration(duration)
                .SetEaseType(ease)
                .Play(input.now);
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            if (context.status == CompStatus.RUNING)
            {
                // In check mode, a running tween finishes at its destination at once.
                if (input.mode == ProcessMode.Quick)
                {
                    context.Stop(context.dst);
                }
                else
                {
                    context.MoveTo(context.tween.Update(input.now));
                    if (context.tween.state == TweenState.STOPPED)
                    {
                        context.Stop(context.dst);
                    }
                }
            }

            return context.status != CompStatus.COMPLETE ? BehaviorStatus.Running : BehaviorStatus.Success;
        }
    }
}
