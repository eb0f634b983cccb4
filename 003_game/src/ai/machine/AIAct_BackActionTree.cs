/*
 * Behavior action that walks an entity back to the position of the cached runner for its
 * configured action type. OnStart clears the entity's targets, checks that the action's scene
 * entry allows going back to the tree, and then either finishes at once or starts a path-finding
 * coroutine. OnUpdate steps that coroutine until a path arrives, then ticks an RVO path runner
 * each frame until it reports Done. The Context keeps the coroutine and the runner between calls,
 * and Clean exits the runner.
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

namespace game.ai.machine
{
    public sealed class AIAct_BackActionTree : CpxAction
    {
        private sealed class Context : RpxContext
        {
            internal readonly SpeedSource source = new();

            internal PathRunner_RVO runner;

            internal SpeedData speedData;

            internal IEnumerator finding;

            protected override void Clean()
            {
                if (runner != null)
                {
                    runner.Exit();
                    runner = null;
                }

                finding = null;
            }
        }

        /// <summary>
        /// Action type whose Normal-phase entry supplies the back mode flag and the cached runner
        /// whose position is the destination.
        /// </summary>
        public ActionType mode;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<Context>(input);
            model.targets.Back();
            var actions = model.actionCollection;
            if (!actions.TryGet(mode, ActionPhase.Normal, out var sce)
                || (sce.backMode & BackMode.BackTree) == 0)
            {
                ctx.status = CompStatus.FAILURE;
                return;
            }

            var tree = actions.GetCachedRunner(sce);
            // Within 0.1 units horizontally (squared distance below 0.01) the entity counts as
            // already there, so the action completes without any path search.
            if (tree == null || (tree.position - model.position).ToVec2().sqrMagnitude < 0.01)
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }

            // Speed is read here, before the coroutine starts, because find_path copies
            // speedData.speed into the speed source once the path is ready.
            model.physic.TryGetSpeed(ActionMode.Back, out ctx.speedData);
            ctx.status = CompStatus.RUNING;
            ctx.finding = find_path(model, ctx, tree.position);
        }

        static IEnumerator find_path(IModelEntity model, Context ctx, UnityEngine.Vector3 to)
        {
            using var finder = new AsyncPath();
            var hander = finder.finder.Find(model, to);
            while (!hander.isDone)
                yield return null;
            if (hander.error)
            {
                hander.Log();
                ctx.status = CompStatus.FAILURE;
                yield break;
            }

            ctx.source.entity = model;
            ctx.source.origin = ctx.speedData.speed;
            new AnimatorSetJob().SetBool(model, AnimatorType.IsRunning, true);
            new AnimatorSetJob().SetInt(model, AnimatorType.SpeedMode, ctx.speedData.speedMode);
            ctx.runner = PathRunner_RVO.Get();
            ctx.runner.Set(model, ctx.source, hander.path);
            ctx.runner.Enter();
            ctx.finding = null;
        }

        static void move_next(Context ctx, double now)
        {
            // Steps the path-finding coroutine once per update. The runner is only ticked after
            // the coroutine has finished, because find_path creates the runner on its last step.
            if (ctx.finding != null && !ctx.finding.MoveNext()) ctx.finding = null;
            if (ctx.finding != null) return;
            if (ctx.runner == null) return;
            ctx.runner.Tick(now);
            if (ctx.runner.Done) ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            move_next(ctx, input.now);
            return ctx.status.Get();
        }
    }
}
