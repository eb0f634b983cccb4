/*
 * Walks the helper to its caller, re-aimed every interval seconds, and within threshold sets it on
 * the wanted entity.
 */
using System;
using game.ai.entity;
using game.ai.personality.task;
using game.ai.runner;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class AIAct_Help : CpxAction
    {
        public float interval;
        public float threshold;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();
            var npc = model.data as Aux_Npc;
            if (npc == null) throw new Exception(string.Format("{0} Aux_Npc Lost", model.name));
            ctx.task = npc.nextTask as NpcTask_GoHelp;
            if (ctx.task == null) throw new Exception("go help task lost");
            ctx.next = 0;
            ctx.status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status != CompStatus.RUNING) return ctx.status.Get();
            var model = input.GetEntity<IModelEntity>();
            // Once within threshold of the caller the helper turns on the wanted entity.
            if (model.DistanceTo(ctx.task.helpTarget) <= threshold)
            {
                ctx.remove_runner();
                new NpcTask_Attack { target = ctx.task.wanted }.Execute(model);
                ctx.status = CompStatus.COMPLETE;
                return ctx.status.Get();
            }

            // The walk is re-aimed at the caller's current position every interval seconds.
            if (ctx.runner == null || ctx.runner.Done || input.now >= ctx.next)
            {
                ctx.remove_runner();
                ctx.runner = GotoPositionRunner_RVO.Get();
                ctx.runner.Set(model, ctx.task.helpTarget.position);
                ctx.runner.Enter();
                ctx.next = input.now + interval;
            }

            ctx.runner.Tick(input.now);
            return ctx.status.Get();
        }

        private sealed class Context : RpxContext
        {
            internal NpcTask_GoHelp task;
            internal GotoPositionRunner_RVO runner;
            internal double next;

            internal void remove_runner()
            {
                if (runner != null)
                {
                    runner.Exit();
                    runner = null;
                }
            }

            protected override void Clean()
            {
                remove_runner();
            }
        }
    }
}
