/*
 * Animates the main camera's orthographic size toward a target value over a duration. OnStart
 * records the start time and size in the Context. OnUpdate interpolates linearly by elapsed time
 * and sets the exact size at the end. Every write goes through Context.size, so the camera and the
 * ICameraControl rawOrthsize stay equal.
 */
using game.cam;
using game.manager;
using pure.behavior;
using pure.database.tree;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_CamOrthSize : SceneActBase
    {
        private class Context : BTContext
        {
            internal double startTime;
            internal float startSize;
            internal Camera camera;
            internal ICameraControl ctrl;

            protected override void Clean()
            {
                base.Clean();
                camera = null;
            }

            /// <summary>
            /// Writes the camera and, when a controller is present, the controller's raw size, so
            /// neither keeps an old value.
            /// </summary>
            internal float size
            {
                set
                {
                    camera.orthographicSize = value;
                    if (ctrl != null)
                    {
                        ctrl.rawOrthsize = value;
                    }
                }
            }
        }

        public float size;
        public float duration;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            context.startTime = input.now;
            context.camera = SceneCenter.mainCamera;
            context.ctrl = context.camera.GetComponent<ICameraControl>();

            // A camera already at the target size, within 0.0001, succeeds without any change.
            if (System.Math.Abs(context.camera.orthographicSize - size) < 0.0001f)
            {
                context.status = CompStatus.COMPLETE;
                return;
            }

            // A near-zero duration applies the size at once, so OnUpdate never divides by it.
            if (System.Math.Abs(duration) < 0.0001f)
            {
                context.size = size;
                return;
            }

            context.startSize = context.camera.orthographicSize;
            context.status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            if (context.status == CompStatus.RUNING)
            {
                // This is the elapsed fraction of the duration. With a start of 10.0, now at 10.5
                // and a duration of 2, t is 0.25, so the size is a quarter of the way from the
                // start size to the target.
                var t = (float) (input.now - context.startTime) / duration;
                if (t >= 1)
                {
                    context.size = size;
                    context.status = CompStatus.COMPLETE;
                }
                else
                {
                    context.size = Mathf.Lerp(context.startSize, size, t);
                }
            }

            return context.status != CompStatus.RUNING ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
    }
}
