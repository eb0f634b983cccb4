/*
 * Runs the model's think collection for one phase and executes any task it returns. The collection
 * is reset at start, and the method setting decides how long the node thinks. StopIfNoTree
 * succeeds at once when the phase is absent and otherwise keeps thinking. Once thinks a single
 * time and succeeds. RunningIfNotTree keeps thinking every update.
 */
using System;
using game.ai.entity;
using game.ai.personality;
using game.ai.personality.task;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class AIAct_Think : CpxAction
    {
        public ThinkPhase       phase;
        public ThinkMethod      method;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var ctx   = GetContext<RpxZero>(input);
            var c     = model.thinkCollection;
            // Reset runs on every start, before any thinking.
            c.Reset();
            ctx.status = CompStatus.RUNING;
            switch (method)
            {
                case ThinkMethod.StopIfNoTree:
                    if (!c.Contains(phase))
                    {
                        ctx.status = CompStatus.COMPLETE;
                        return;
                    }
                    break;
                case ThinkMethod.Once:
                    think(model, input.now);
                    ctx.status = CompStatus.COMPLETE;
                    return;
                case ThinkMethod.RunningIfNotTree: break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        private void think(IModelEntity model, double now)
        {
            var task = model.thinkCollection.Think(phase, now);
            // A null task means nothing to do on this pass.
            if (task != null) { task.Execute(model); }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<RpxZero>(input);
            // No code here changes status after OnStart, so a Running Think node thinks on every
            // update until the tree stops it.
            if (ctx.status == CompStatus.RUNING)
            {
                var model = input.GetEntity<IModelEntity>();
                think(model, input.now);
            }

            return ctx.status.Get();
        }
    }
}
