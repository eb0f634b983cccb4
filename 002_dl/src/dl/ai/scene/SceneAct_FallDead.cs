/*
 * On start, marks the node running and stores the current scene time in its per-run context.
 * fallDuration defaults to 5, and the other fields are set on the node.
 */
namespace dl.ai.scene
{
    using game.ai.scenetree;
    using pure.behavior;
    using pure.database.tree;
    using pure.utils.tween;
    using UnityEngine;

    public sealed class SceneAct_FallDead : SceneActBase
    {
        public float fallDuration = 5;
        public int waypoint;
        public Vector3[] points;
        public EasePathType pathType;

        private sealed class Context : BTContext
        {
            internal double start;
        }

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var c = GetContext<Context>(input);
            c.status = CompStatus.RUNING;
            c.start = input.now;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var c = GetContext<Context>(input);
            return input.now - c.start >= fallDuration ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
    }
}
