/*
 * Behavior action that sends an NPC back to its birth point when its Idle action entry carries the
 * BackBirth flag. OnStart sets the status to COMPLETE by default. It switches to RUNING and starts
 * a path-finding coroutine only when the entity is an Aux_Npc, the flag is set and the NPC stands
 * at least 0.5 units from its birth point. Each OnUpdate steps the coroutine; once the coroutine
 * has created the RVO runner, OnUpdate ticks the runner until it is Done, then exits it and
 * completes.
 */
using System.Collections;
using game.ai.auxliliary;
using game.ai.entity;
using game.ai.runner;
using game.mono.data;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using pure.utils.animation;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.machine
{
    public class AIAct_BackBirthPlace : CpxAction
    {
        private sealed class Context : RpxContext
        {
            internal readonly SpeedSource speed = new();

            internal PathRunner_RVO runner;

            internal Vector3 destiny;
            internal SpeedData speedData;

            internal IEnumerator process;

            protected override void Clean()
            {
                if (runner != null)
                {
                    runner.Exit();
                    runner = null;
                }

                process = null;
                speed.Reset();
            }
        }

        static IEnumerator find_path(Context ctx, IModelEntity model)
        {
            using var finder = new AsyncPath();
            var handler = finder.finder.Find(model, ctx.destiny);
            while (!handler.isDone)
                yield return null;
            if (handler.error)
            {
                // A failed path search ends the action as COMPLETE rather than FAILURE, so the
                // behavior tree carries on as though the NPC had arrived.
                ctx.status = CompStatus.COMPLETE;
                handler.Log();
                yield break;
            }

            new AnimatorSetJob().SetBool(model, AnimatorType.IsRunning, true);
            new AnimatorSetJob().SetInt(model, AnimatorType.SpeedMode, ctx.speedData.speedMode);
            ctx.speed.entity = model;
            ctx.runner = PathRunner_RVO.Get();
            ctx.runner.Set(model, ctx.speed, handler.path);
            ctx.runner.Enter();
        }

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.status = CompStatus.COMPLETE;
            var model = input.GetEntity<IModelEntity>();
            model.targets.Back();
            if (model.data is not Aux_Npc npc) return;
            if (!should_return(model)) return;
            ctx.destiny = npc.birthPoint;
            // Compares squared distances to avoid a square root. For example, an NPC 0.4 units
            // away gives 0.16, which is below 0.25, so the action completes without moving.
            if ((ctx.destiny - model.position).sqrMagnitude < 0.5f.Sqr()) return;
            model.physic.TryGetSpeed(ActionMode.Back, out ctx.speedData);
            ctx.speed.entity = model;
            ctx.speed.origin = ctx.speedData.speed;
            ctx.status = CompStatus.RUNING;
            ctx.process = find_path(ctx, model);
        }

        static bool should_return(IModelEntity model)
        {
            if (!model.actionCollection.TryGet(ActionType.Idle, ActionPhase.Normal, out var task)) return false;
            return (task.backMode & BackMode.BackBirth) != 0;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            tick(ctx, input);
            return ctx.status.Get();
        }

        static void tick(Context ctx, CpxInput input)
        {
            // Nothing is ticked once the status has left RUNING, and that includes after a failed
            // search.
            if (ctx.status != CompStatus.RUNING) return;
            // The coroutine is stepped once per update. The runner stays null until the search
            // finishes, so the check below returns early while the search runs.
            if (ctx.process != null && !ctx.process.MoveNext()) ctx.process = null;
            if (ctx.runner == null) return;
            ctx.runner.Tick(input.now);
            if (ctx.runner.Done)
            {
                // The runner is exited here as soon as the birth point is reached, rather than
                // only later in Clean.
                ctx.runner.Exit();
                ctx.runner = null;
                ctx.status = CompStatus.COMPLETE;
            }
        }
    }
}
