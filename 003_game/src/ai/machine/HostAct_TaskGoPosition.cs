/*
 * Walks the host entity to a fixed point taken from the head task of HostTaskManager. That task is
 * either a HostTask_GoPosition or a HostTask_GoRegion resolved to its region centre. OnStart
 * claims the task and notifies Lua, OnUpdate runs move_next every frame until the point is reached
 * or the task ends, and OnStop notifies Lua on exit. The destination reaches the movement code
 * through the blackboard after a short frame delay.
 */
using game.ai.entity;
using game.manager;
using game.physic;
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.utils.mathTools;
using UnityEngine;
using XLua;
namespace game.ai.machine
{

    public class HostAct_TaskGoPosition : HostAct_TaskCore
    {
        /// <summary>
        /// Per-run state. The position is fixed when the task is claimed, so a region task's centre
        /// is read only once.
        /// </summary>
        private sealed class Context : TaskContext
        {
            internal Vector3 position;
            internal HostTask task;
            internal int frame;
            protected override void on_clean()
            {
                this.task = null;
                this.frame = 0;
                this.position = Vector3.zero;
            }
        }
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();
            var task = tryget_task(model, out ctx.task, out ctx.position);
            if (!task)
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            ctx.frame = 0;
            CallLuaEnter(ctx.task);
            ctx.status = CompStatus.RUNING;
        }
        /// <summary>
        /// Arrival is tested from the third call on. The destination and Running movement are
        /// written on the fourth call, when frame was 3.
        /// </summary>
        private static bool update_frame(Context ctx, CpxInput input)
        {
            if (ctx.frame++ == 3)
            {
                input.blackboard.Set(AIMachineParameter.BB_DESTINY, ctx.position);
                var param = input.GetParam();
                param.SetInt(AIMachineParameter.MOVE_MODE, (int)NavMoveMode.Running);
            }
            return ctx.frame >= 3;
        }
        /// <summary>
        /// Accepts a position task, or a region task resolved to its centre. Any other head type,
        /// an unknown region, or a finished or aborted head yields false and leaves the queue as it
        /// is. A start already within 0.1 units in 3D accomplishes and removes the task at once.
        /// </summary>
        private static bool tryget_task(IMovable model, out HostTask task, out Vector3 pos)
        {
            pos = Vector3.zero;
            task = HostTaskManager.Peek();
            if (task is HostTask_GoPosition goPos)
            {
                pos = goPos.position;
            }
            else
            {
                if (task is HostTask_GoRegion goRegion)
                {
                    if (!goRegion.GetPosition(out pos))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            if (task.GetStatus() == CompStatus.COMPLETE || task.GetStatus() == CompStatus.FAILURE)
            {
                return false;
            }
            if ((model.position - pos).magnitude < 0.1f)
            {
                task.Accomplish();
                HostTaskManager.Remove(task);
                return false;
            }
            task.Start();
            return true;
        }
        private static void move_next(Context ctx, CpxInput input, IMovable model)
        {
            if (ctx.status != CompStatus.RUNING)
            {
                return;
            }
            // An abort from outside restores walking movement and ends the action without touching
            // the queue.
            if (ctx.task.GetStatus() == CompStatus.FAILURE)
            {
                input.GetParam().SetInt(AIMachineParameter.MOVE_MODE, (int)NavMoveMode.Walking);
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            // Arrival uses the 2D vector that VectorMath.ToVec2 makes of the offset, within 0.1
            // units, unlike the 3D test in tryget_task.
            if (update_frame(ctx, input) && VectorMath.ToVec2(model.position - ctx.position).magnitude < 0.1)
            {
                input.GetParam().SetInt(AIMachineParameter.MOVE_MODE, (int)NavMoveMode.Walking);
                ctx.task.Accomplish();
                HostTaskManager.Remove(ctx.task);
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            // With aborts handled above, this is reached when the task was accomplished from
            // outside. It is removed and the action ends.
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
            move_next(ctx, input, model);
            return ctx.status.Get();
        }
        protected override void OnStop(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            CallLuaExit(ctx.task);
            base.OnStop(input, output);
        }
    }
}
