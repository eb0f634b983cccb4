/*
 * Walks the host entity to the teleport that leads to the next scene on a HostTask_GoScene's path.
 * OnStart claims the head task and picks the nearest matching teleport. OnUpdate runs move_next
 * until the entity stands in that teleport's range, and OnStop notifies Lua. Reaching the teleport
 * ends only this action; the task stays queued so the journey continues in the following scene.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.manager;
using game.mono;
using game.mono.mono;
using game.mono.range;
using game.physic;
using game.scene;
using pure.behavior;
using pure.database;
using pure.database.tree;
using pure.physic;
using pure.stateMachine.machine;
using pure.utils.memory;
using UnityEngine;
using XLua;
namespace game.ai.machine
{
    public class HostAct_TaskGoScene : HostAct_TaskCore
    {
        private sealed class Context : TaskContext
        {
            internal Teleport_Dll target;
            internal HostTask_GoScene task;
            internal int frame;
            protected override void on_clean()
            {
               this.target = null;
               this.task = null;
               this.frame = 0;
            }
        }
        private static readonly TeleportComparer s_comparer = new TeleportComparer();
        /// <summary>
        /// Orders teleports nearest first by squared distance to pos, which get_teleport sets
        /// before each sort. It never returns 0, so equally distant teleports have no fixed order.
        /// </summary>
        private class TeleportComparer : ArrayObjectComparer<Teleport_Dll>
        {
            internal Vector3 pos;
            protected override int CompareUnit(Teleport_Dll x, Teleport_Dll y)
            {
                if ((x.transform.position - pos).sqrMagnitude < (y.transform.position - pos).sqrMagnitude)
                {
                    return -1;
                }
                return 1;
            }
        }
        /// <summary>
        /// Returns the teleport to the task's next scene, choosing the nearest when several exist.
        /// Returns null when the path has no next scene or no teleport is found. The pooled list is
        /// used only inside the using block, so only the chosen element leaves it.
        /// </summary>
        private static Teleport_Dll get_teleport(IModelEntity model, HostTask_GoScene task)
        {
            if (task.next == -1)
            {
                return null;
            }
            using (var wrap = new RecycleListVO<Teleport_Dll>())
            {
                var list = wrap.list;
                Teleport_Dll telport = null;
                if (EntityManager.FindTeleport(model, task.next, list))
                {
                    if (list.Count > 1)
                    {
                        s_comparer.pos = model.position;
                        list.Sort(s_comparer);
                    }
                    telport = list[0];
                }
                return telport;
            }
        }
        /// <summary>
        /// A destination scene already reached accomplishes the task. A missing teleport aborts it
        /// so Lua receives false. Otherwise the task is started.
        /// </summary>
        private static bool tryget_task(IModelEntity model, out HostTask_GoScene task, out Teleport_Dll tel)
        {
            task = HostTaskManager.Peek<HostTask_GoScene>();
            tel = null;
            if (task == null)
            {
                return false;
            }
            if (task.Arrived())
            {
                task.Accomplish();
                HostTaskManager.Remove(task);
                return false;
            }
            tel = get_teleport(model, task);
            // This is Unity's object truth test, so a destroyed teleport also counts as missing.
            if (!tel)
            {
                task.Abort();
                HostTaskManager.Remove(task);
                return false;
            }
            task.Start();
            return true;
        }
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();
            var task = tryget_task(model, out ctx.task, out ctx.target);
            if (!task)
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            ctx.frame = 0;
            CallLuaEnter(ctx.task);
            ctx.status = CompStatus.RUNING;
        }
        private static bool update_frame(Context ctx, CpxInput input)
        {
            if (ctx.frame++ == 3)
            {
                input.blackboard.Set(AIMachineParameter.BB_DESTINY, ctx.target.transform.position);
                var param = input.GetParam();
                param.SetInt(AIMachineParameter.MOVE_MODE, (int)NavMoveMode.Running);
            }
            return ctx.frame >= 3;
        }
        /// <summary>
        /// Non-rect ranges use the teleport's own area test. A rect range compares distance to the
        /// teleport's centre against radius minus 0.3; for example, radius 2 requires being closer
        /// than 1.7.
        /// </summary>
        private static bool in_range(IModelEntity entity, Teleport_Dll tel)
        {
            if (tel.range.mode != RangeMode.Round)
            {
                return tel.InArea(entity.position);
            }
            return (tel.transform.position - entity.position).magnitude < tel.range.radius - 0.3;
        }
        private static void move_next(Context ctx, CpxInput input, IModelEntity model)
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
            // Reaching the teleport ends the action but neither accomplishes nor removes the task,
            // so it stays at the head of the queue. After the scene changes, a later OnStart
            // either finds Arrived true or heads for the teleport to the following scene on the
            // path.
            if (ctx.status == CompStatus.RUNING && update_frame(ctx, input) && in_range(model, ctx.target))
            {
                input.GetParam().SetInt(AIMachineParameter.MOVE_MODE, (int)NavMoveMode.Walking);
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
