/*
 * Clears a target slot when the owner's relation to the target it held at start has changed.
 * OnStart records the slot's entity and the relation to it. The shared check runs on each update,
 * when the action stops, or both, as the mode flags choose. Once the slot is cleared the
 * remembered target is dropped, so later checks do nothing.
 */
using pure.behavior;
using pure.stateMachine.machine;
using game.ai.entity;
using pure.database.tree;

namespace game.ai.machine
{
    public class AIAct_RemoveTargetOnRelation : CpxAction
    {
        /// <summary>
        /// Per-run state; Clean drops the target reference so a reused context starts without a
        /// stale entity.
        /// </summary>
        class Context : RpxContext
        {
            public IModelEntity target;
            public Relation relation;
            protected override void Clean()
            {
                base.Clean();
                target = null;
            }
        }

        /// <summary>
        /// Flags, so a value of 0x03 checks on every update and once more when the action stops.
        /// </summary>
        [System.Flags]
        public enum Mode
        {
            CheckAtUpdate = 0x01,
            CheckAtExit = 0x02,
        }

        public TargetType type;
        public Mode mode;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();
            // Unknow stays when the slot is empty, and check then returns at once because target
            // is null.
            ctx.relation = default(Relation);
            ctx.target = model.targets.Get(type);
            if (ctx.target != null)
            {
                ctx.relation = model.GetRelationTo(ctx.target);
            }
            ctx.status = CompStatus.RUNING;
        }

        void check(Context ctx, IModelEntity model)
        {
            if (ctx.target == null)
            {
                return;
            }

            if (ctx.target.mode == game.mono.data.ActionMode.Dead)
            {
                return;
            }

            // Leaves the slot alone when it no longer matches the remembered target's id, so a
            // target set by another action is not cleared.
            if (ctx.target.id != model.targets.GetSlot(type))
            {
                return;
            }

            // The relation is compared with the one taken at start, not with a fixed side; an
            // enemy at start that is still an enemy is kept.
            if (model.GetRelationTo(ctx.target) == ctx.relation)
            {
                return;
            }

            model.targets.Set(type, null);
            ctx.target = null;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();

            if ((mode & Mode.CheckAtUpdate) != 0)
            {
                check(ctx, model);
            }
            // Always Running; this action never finishes by itself.
            return BehaviorStatus.Running;
        }

        protected override void OnStop(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();

            if ((mode & Mode.CheckAtExit) != 0)
            {
                check(ctx, model);
            }
        }
    }
}
