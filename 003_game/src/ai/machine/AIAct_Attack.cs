/*
 * Runs an entity's queued attacks one after another through AttackRunner. try_fire takes the next
 * SimpleInfo attack, records the collection's break frame and enters a new runner; in Once mode a
 * second call halts instead. Each update ticks the runner. When the runner is done, the update
 * clears temporary hit-proofing, unlocks the collection and fires the next attack, halting when
 * none is left. If the break frame has risen since firing, the current attack is deleted and the
 * next one is fired at once. OnStop deletes whatever attack is current.
 */
using game.ai.entity;
using game.ai.firefx;
using game.ai.machine.vo;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using pure.utils.animation;

namespace game.ai.machine
{
    public class AIAct_Attack : CpxAction
    {
        public enum Mode
        {
            Keep,
            Once
        }

        public Mode mode;

        private sealed class Context : RpxContext
        {
            internal AttackRunner runner;
            internal int frame;
            internal int count;

            internal void Clear()
            {
                if (runner != null)
                {
                    runner.Exit();
                    runner = null;
                }
            }

            protected override void Clean()
            {
                base.Clean();
                Clear();
            }

        }

        private void try_fire(Context ctx, IModelEntity model)
        {

            // count counts calls, so in Once mode the call at start makes it 1 and the call after
            // the first attack finishes halts.
            if (mode == Mode.Once && ctx.count > 0)
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            ctx.count++;
            var set = model.attackCollection;
            if (!set.TryGet(out var vo) || vo.smode != AttackVoInfoType.SimpleInfo)
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }

            // This is a snapshot of breakFrame; a larger value on a later update means the attack
            // was broken off.
            ctx.frame = model.attackCollection.breakFrame;
            ctx.runner = new AttackRunner();

            ctx.runner.SetEntity(model).SetVO(vo)
                .Enter();
            ctx.status = CompStatus.RUNING;
        }

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<Context>(input);
            ctx.status = CompStatus.RUNING;

            var set = new AnimatorSetJob();
            set.SetBool(model, AnimatorType.IsRunning, false);

            // Resetting count on start lets Once mode fire again each time the node restarts.
            ctx.count = 0;
            try_fire(ctx, model);
        }

        private static void remove_fire(Context ctx, IModelEntity model)
        {
            ctx.Clear();
            model.hitProofCollection.ClearTemp();
            model.attackCollection.Unlock();
            model.attackCollection.DeleteCurrent();
        }


        private void move_next(Context ctx, IModelEntity model, double now)
        {
            if (ctx.status != CompStatus.RUNING) return;

            // On a break, remove_fire exits the runner and deletes the current attack before the
            // next one is fired. If none can be fired, the runner stays null and the check below
            // halts.
            if (model.attackCollection.breakFrame > ctx.frame)
            {
                remove_fire(ctx, model);
                try_fire(ctx, model);
            }

            if (ctx.runner == null)
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }

            ctx.runner.Tick(now);
            // A finished attack is unlocked but not deleted on this path.
            if (!ctx.runner.Done) return;
            model.hitProofCollection.ClearTemp();
            model.attackCollection.Unlock();
            ctx.Clear();
            try_fire(ctx, model);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<Context>(input);
            move_next(ctx, model, input.now);
            return ctx.status.Get();
        }

        protected override void OnStop(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            remove_fire(GetContext<Context>(input), model);
            base.OnStop(input, output);
        }
    }
}
