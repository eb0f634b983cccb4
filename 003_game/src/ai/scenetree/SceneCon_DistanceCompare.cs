/*
 * Compares the distance between the host and a target with a threshold. OnStart resolves the
 * target once into the Context and tests it. If the test fails and untilSuccess is set, the step
 * stays Running and OnUpdate tests again on each update until it passes. A target that cannot be
 * resolved fails at once.
 */
using game.physic;
using pure.behavior;
using pure.database.tree;
using pure.utils.enumeration;
using pure.utils.mathTools;
using UnityEngine;
using CompStatus = pure.database.tree.CompStatus;

namespace game.ai.scenetree
{
    public sealed class SceneCon_DistanceCompare : SceneActBase
    {
        private class Context : BTContext
        {
            internal object target;

            /// <summary>
            /// Accepts a GameObject, using its transform position, or an IMovable. Any other
            /// resolved object gives no position, and the check returns false.
            /// </summary>
            internal bool Get(out Vector3 pos)
            {
                pos = Vector3.zero;
                if (target is GameObject)
                {
                    pos = (target as GameObject).transform.position;
                    return true;
                }

                if (target is IMovable)
                {
                    pos = (target as IMovable).position;
                    return true;
                }

                return false;
            }

            protected override void Clean()
            {
                base.Clean();
                target = null;
            }
        }

        public TargetObject targetObj;
        public float threshold = 0.5f;
        public ValueCompareType compare;
        public bool untilSuccess;

        private bool check(Context ctx, IMovable host)
        {
            Vector3 pos;
            if (!ctx.Get(out pos))
            {
                return false;
            }

            // ToVec2 reduces the offset to 2D. Its length is the left operand of the comparison
            // with threshold, which defaults to 0.5.
            var distance = (host.position - pos).ToVec2().magnitude;
            return distance.Compare(threshold, compare);
        }

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            if (!targetObj.TryGet(input.host, out context.target))
            {
                context.status = CompStatus.FAILURE;
                return;
            }

            if (check(context, input.host))
            {
                context.status = CompStatus.COMPLETE;
            }
            else
            {
                // Without untilSuccess, the first miss fails. With it, the step waits in Running.
                context.status = !untilSuccess ? CompStatus.FAILURE : CompStatus.RUNING;
            }
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            if (context.status == CompStatus.RUNING)
            {
                if (check(context, input.host))
                {
                    context.status = CompStatus.COMPLETE;
                }
            }

            // Running continues until a check passes. This code sets no time limit.
            return context.status == CompStatus.COMPLETE
                ? BehaviorStatus.Success
                : (context.status == CompStatus.RUNING ? BehaviorStatus.Running : BehaviorStatus.Failure);
        }
    }
}
