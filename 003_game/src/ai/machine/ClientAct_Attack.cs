/*
 * Fires an entity's queued attack through the Lua skill bridge, then waits until the attack is
 * done or a deadline passes. OnStart clears the running animation flag, sets the deadline
 * BAD_VO_LIFE after input.now and calls try_fire, which takes the next attack and notifies Lua.
 * Each update calls move_next. Once the attack is done or overdue, move_next clears temporary
 * hit-proofing, unlocks the collection and halts. OnStop always deletes the current attack, so
 * stopping early discards it.
 */
using game.ai.client;
using game.ai.entity;
using game.ai.machine.vo;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using pure.utils.animation;
using UnityEngine;

namespace game.ai.machine
{
    public class ClientAct_Attack : CpxAction
    {
        /// <summary>
        /// This is the longest time one attack may run. A start at now = 100 gives due = 130, and
        /// from 130 on move_next halts even if the attack is not done.
        /// </summary>
        private const float BAD_VO_LIFE = 30;
        private static void try_fire(Context ctx, IModelEntity model)
        {
            var set = model.attackCollection;
            // Only SimpleInfo attacks are handled; an empty collection or any other kind halts
            // without firing.
            if (!set.TryGet(out var vo) || vo.smode != AttackVoInfoType.SimpleInfo)
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }

            ctx.current = vo;
            // When the attack has no target, a target id of 0 is sent.
            var result = lua.BridgeSkillUtils.NotifyFire(new()
            {
                entityId = model.id,
                world = vo.position,
                uuid = vo.uuid,
                skillId = vo.skillId,
                targetId = vo.target != null ? vo.target.id : 0
            });
            // When the bridge refuses, the attack is removed by its uuid and the context forgets
            // it, so the next move_next finds no current attack and halts.
            if (!result)
            {
                ctx.status = CompStatus.COMPLETE;
                set.Remove(vo.uuid);
                ctx.Clear();
            }

            ctx.status = CompStatus.RUNING;
        }

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<Context>(input);

            ctx.status = CompStatus.RUNING;
            ctx.due = input.now + BAD_VO_LIFE;

            var set = new AnimatorSetJob();
            set.SetBool(model, AnimatorType.IsRunning, false);

            try_fire(ctx, model);
        }

        private static void remove_fire(Context ctx, IModelEntity model)
        {
            ctx.Clear();
            model.hitProofCollection.ClearTemp();
            model.attackCollection.Unlock();
            model.attackCollection.DeleteCurrent();
        }

        private static void move_next(Context ctx, IModelEntity model, CpxInput input)
        {
            if (ctx.status != CompStatus.RUNING) return;

            // With no current attack there is nothing to wait for, so the node halts on this
            // update.
            if (ctx.current == null)
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }

            if (!ctx.current.done && !(input.now >= ctx.due))
            {
                return;
            }

            model.hitProofCollection.ClearTemp();
            model.attackCollection.Unlock();
            ctx.Clear();
            ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<Context>(input);
            move_next(ctx, model, input);
            // EnterAttack runs on every update, including the one that halts.
            model.data.EnterAttack();
            return ctx.status.Get();
        }

        protected override void OnStop(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            // Unlike normal completion, which only unlocks, stopping also deletes the current
            // attack from the collection.
            remove_fire(GetContext<Context>(input), model);
            base.OnStop(input, output);
        }

        private class Context : RpxContext
        {
            internal AttackVO current;
            internal double due;

            internal void Clear()
            {
                current = null;
            }

            protected override void Clean()
            {
                base.Clean();
                Clear();
            }
        }
    }
}
