/*
 * Moves the character to an escape point away from the task's threat. A Flee think is tried first:
 * if it yields a task, that task runs and the node succeeds at once. Otherwise the NPC's escape
 * group supplies a destination that a pooled RVO runner walks to, and the node stays Running until
 * the runner is done. With no escape position the mode is set to Back and the node succeeds.
 */
using game.ai.entity;
using game.ai.personality;
using game.ai.personality.task;
using game.ai.runner;
using game.mono.data;
using game.mono.mono;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using UnityEngine;

namespace game.ai.machine
{
    public class AIAct_Flee : CpxAction
    {
        public float minDistance;
        public float threshold;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<Context>(input);
            var npc = model.data as Aux_Npc;
            // Short-circuit: a non-NPC model succeeds without thinking, and a Flee think that
            // produced a task takes priority over the escape route.
            if (npc == null || flee(model, input.now))
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }

            var task = npc.nextTask as NpcTask_Flee;
            if (task == null) { throw new System.Exception("flee task is lost"); }

            var escapeGroup = npc.escapeGroup;
            // The Unity object truth test fails for a null or destroyed escape group. minDistance
            // and the threat position are passed to the group's escape-point search.
            if (escapeGroup && escapeGroup.TryGetEscapePosition(task.awayfrom.position, minDistance, out var dest))
            {
                ctx.runner = GotoPositionRunner_RVO.Get();
                ctx.runner.Set(model, dest);
                ctx.runner.Enter();
                ctx.status = CompStatus.RUNING;
            }
            else
            {
                // With no escape point, fleeing falls back to Back mode and finishes immediately.
                model.mode = ActionMode.Back;
                ctx.status = CompStatus.COMPLETE;
            }
        }

        private static bool flee(IModelEntity model, double now)
        {
            // The think phase may return null, in which case the escape route is used instead.
            var task = model.thinkCollection.Think(ThinkPhase.Flee, now);

            if (task != null)
            {
                task.Execute(model);
                return true;
            }

            return false;
        }

        private static void tick(Context ctx, CpxInput input)
        {
            if (ctx.status != CompStatus.RUNING) { return; }

            ctx.runner.Tick(input.now);
            // The runner is exited and dropped as soon as it is done, so Clean finds nothing left
            // to release.
            if (ctx.runner.Done)
            {
                ctx.runner.Exit();
                ctx.runner = null;
                ctx.status = CompStatus.COMPLETE;
            }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);

            tick(ctx, input);

            return ctx.status.Get();
        }

        private sealed class Context : RpxContext
        {
            internal GotoPositionRunner_RVO runner;

            protected override void Clean()
            {
                if (runner != null)
                {
                    runner.Exit();
                    runner = null;
                }
            }
        }
    }
}
