/*
 * Walks the host entity to the entity named by the HostTask_GoEntity at the head of
 * HostTaskManager's queue. OnStart claims the task and records the target as the model's current
 * target. It then either finishes at once when the model is already in range, or notifies Lua and
 * suspends. OnUpdate runs tick every frame until the target is reached, the task is aborted or the
 * current target changes, and OnStop notifies Lua on exit. All per-run state sits in the Context
 * taken from the input, and tick reads it as OnStart left it.
 */
using game.ai.entity;
using game.manager;
using game.physic;
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.stateMachine;
using pure.stateMachine.machine;
using UnityEngine;
using XLua;
namespace game.ai.machine
{
    public sealed class HostAct_TaskGoEntity : HostAct_TaskCore
    {
        /// <summary>
        /// Claims the queue head only if it is a HostTask_GoEntity whose target exists. A finished
        /// or aborted head is dropped. A head whose target is missing is removed, which aborts it
        /// and reports false to its callback.
        /// </summary>
        private static bool tryget_task(out HostTask_GoEntity task, out IModelEntity target)
        {
            target = null;
            task = HostTaskManager.Peek<HostTask_GoEntity>();
            if (task == null)
            {
                return false;
            }
            if (task.GetStatus() == CompStatus.FAILURE || task.GetStatus() == CompStatus.COMPLETE)
            {
                HostTaskManager.Remove(task);
                return false;
            }
            if (task.TryGetTarget(out target))
            {
                task.Start();
                return true;
            }
            HostTaskManager.Remove(task);
            return false;
        }
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();
            if (!tryget_task(out ctx.task, out ctx.target))
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            // tick compares against this entry, so replacing the current target later aborts the
            // walk.
            model.targets.Set(TargetType.Current, ctx.target);
            if (is_arrive(model, ctx.target))
            {
                ctx.task.Accomplish();
                HostTaskManager.Remove(ctx.task);
                model.LookAt(ctx.target);
                select_npc(ctx.target);
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            // Restarting the counter makes update_frame wait again before it writes the
            // destination.
            ctx.frame = 0;
            CallLuaEnter(ctx.task);
            ctx.status = CompStatus.RUNING;
        }
        private static void select_npc(IModelEntity en)
        {
            // Only NPC targets change: Idle becomes IdleSelected and Execute becomes
            // ExecuteSelected, and other modes stay as they are.
            if ((en.entityType & EntityType.Npc) == 0)
            {
                return;
            }
            if (en.mode == game.mono.data.ActionMode.Idle)
            {
                en.mode = game.mono.data.ActionMode.IdleSelected;
            }
            else if (en.mode == game.mono.data.ActionMode.Execute)
            {
                en.mode = game.mono.data.ActionMode.ExecuteSelected;
            }
        }
        private static bool is_arrive(IMovable model, IModelEntity target)
        {
            // A side position attachment takes precedence and needs the model within 0.1 units of
            // it in 3D. Otherwise nearbyData decides, and a target without it never counts as
            // reached.
            var side_pos = target.GetAttach<IAuxSidePosition>();
            if (side_pos != null)
            {
                return (side_pos.position - model.position).magnitude < 0.1f;
            }
            var range = target.nearbyData;
            return range != null && range.range.InRange(model.position, target.position);
        }
        private static bool update_frame(Context ctx, CpxInput input)
        {
            // Starting from frame 0, calls one and two return false and call three returns true,
            // so arrival checks begin. Call four sees frame 3 and writes the destination and
            // Interact movement; later calls only keep counting.
            if (ctx.frame++ == 3)
            {
                input.blackboard.Set(AIMachineParameter.BB_DESTINY, ctx.target.position);
                var param = input.GetParam();
                param.SetInt(AIMachineParameter.MOVE_MODE, (int)NavMoveMode.Interact);
            }
            return ctx.frame >= 3;
        }
        private static void tick(Context ctx, CpxInput input, IModelEntity model)
        {
            if (ctx.status != CompStatus.RUNING)
            {
                return;
            }
            if (ctx.task.GetStatus() == CompStatus.FAILURE)
            {
                input.GetParam().SetInt(AIMachineParameter.MOVE_MODE, (int)NavMoveMode.Walking);
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            if (update_frame(ctx, input) && is_arrive(model, ctx.target))
            {
                input.GetParam().SetInt(AIMachineParameter.MOVE_MODE, (int)NavMoveMode.Walking);
                ctx.task.Accomplish();
                HostTaskManager.Remove(ctx.task);
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            // Selecting a different current target aborts the task and fires its callback with
            // false; the check below then removes it.
            if (model.targets.Get(TargetType.Current) != ctx.target)
            {
                ctx.task.Abort();
            }
            // Any status but Suspend here, whether from that abort or from the task being
            // accomplished elsewhere, removes the task and ends the action.
            if (ctx.task.GetStatus() != CompStatus.RUNING)
            {
                HostTaskManager.Remove(ctx.task);
                ctx.status = CompStatus.COMPLETE;
            }
        }
        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();
            tick(ctx, input, model);
            return ctx.status.Get();
        }
        protected override void OnStop(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            CallLuaExit(ctx.task);
            base.OnStop(input, output);
        }
        private sealed class Context : TaskContext
        {
            internal HostTask_GoEntity task;
            internal IModelEntity target;
            internal int frame;
            protected override void on_clean()
            {
                this.target = null;
                this.task = null;
                this.frame = 0;
            }
        }
    }
}
