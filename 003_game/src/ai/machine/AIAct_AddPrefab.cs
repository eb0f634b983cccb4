/*
 * When the node starts, attaches a renderer auxiliary that shows prefab on the given body and bone
 * with offset, and the node then keeps running until it is stopped. On stop the renderer is
 * detached only if removeAsExit is set; otherwise it stays on the entity after the node ends.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.stateMachine.machine;
using UnityEngine;

namespace game.ai.machine
{
    public class AIAct_AddPrefab : CpxAction
    {
        public string body;
        public string bone;
        public string prefab;
        public Vector3 offset;
        public bool removeAsExit;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.status = CompStatus.RUNING;
            ctx.renderer = new AuxRenderer(prefab, body, bone, double.MaxValue)
            {
                offset = offset
            };
            input.GetEntity<IModelEntity>().Attach(ctx.renderer);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return GetContext<Context>(input).status.Get();
        }

        protected override void OnStop(CpxInput input, CpxOutput output)
        {
            var rc = GetContext<Context>(input);
            // The context holds the renderer so that stopping detaches exactly the instance
            // attached on start.
            if (removeAsExit)
            {
                var renderer = rc.renderer;
                var model = input.GetEntity<IModelEntity>();
                if (null != renderer)
                {
                    model.Detach(renderer);
                }
                rc.renderer = null;
            }
        }

        private sealed class Context : RpxContext
        {
            internal AuxRenderer renderer;
            protected override void Clean()
            {
                // Clean drops the reference without detaching, so cleanup alone leaves the
                // renderer attached.
                renderer = null;
            }
        }
    }
}
