/*
 * Starts a scene plot object, found by instance id, with the host as player, then checks on it
 * each update through the Context that keeps the plot. If the id resolves to no object, the action
 * succeeds at once without playing anything.
 */
using game.mono.mono;
using pure.behavior;
using pure.database.tree;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_PlayPlot : SceneActBase
    {
        public int plot;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            var obj = plot.InstanceIdToObject<Plot_Dll>();
            if (!obj) {
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            ctx.status = CompStatus.RUNING;
            ctx.plot = obj;
            obj.Play(input.host);
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            // Success is set once the plot is done or its object is gone.
            if (ctx.status == CompStatus.RUNING && (!ctx.plot || ctx.plot.Done())) {
                ctx.status = CompStatus.COMPLETE;
            }
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }


        private class Context : BTContext
        {
            internal Plot_Dll plot;

            protected override void Clean()
            {
                base.Clean();
                plot = null;
            }
        }
    }
}
