/*
 * Picks an attack skill against a chosen target and queues it in the model's attack collection.
 * The skill lookup goes through BridgeSkillUtils using the target id, the distance and the NPC's
 * attack entry time. If no skill is available yet, the node stays Running and retries every
 * update. Meanwhile it loops the AttackIdle tree, or just faces the target when there is no such
 * tree. A missing target makes the node fail.
 */
using game.ai.entity;
using game.ai.machine.vo;
using game.ai.scenetree;
using game.lua;
using game.mono.data;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.utils.animation;

namespace game.ai.machine
{
    public class AIAct_SelectSkill : CpxAction
    {
        public TargetType target;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx   = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();
            // Resets the RandomMode animator int and empties the attack queue before a new choice,
            // so only the selected skill is queued.
            new AnimatorSetJob().SetInt(model, AnimatorType.RandomMode, 0);
            model.attackCollection.Clear();
            var tar = model.targets.Get(this.target);
            if (tar == null) { ctx.status = CompStatus.FAILURE; }
            else
            {
                ctx.target = tar;
                if (tryget_skill(ctx, model)) { ctx.status = CompStatus.COMPLETE; }
                else
                {
                    tryget_tree(model, out ctx.runner);
                    ctx.status = CompStatus.RUNING;
                }
            }
        }

        private static bool tryget_skill(Context ctx, IModelEntity model)
        {
            var data            = model.data as Aux_Npc;
            // Non-NPC models pass -1 as the attack entry time.
            var enterAttackTime = data != null ? data.attackEnterTime : -1;
            var tar             = ctx.target;

            var info = new SkillRetrieverInfo
                       {
                           entityId    = model.id
                         , targetId    = tar.id
                         , enterAttackTime = enterAttackTime
                         , distance        = model.DistanceTo(tar)
                       };
            // On success the skill is aimed at the target's current position and queued; the
            // node's Success then depends on this queue entry.
            if (BridgeSkillUtils.TryGetSkill(info, out var skill))
            {
                skill.target   = tar;
                skill.position = tar.position;
                skill.type     = FireLocation.Target;
                model.attackCollection.Add(skill);
                return true;
            }

            return false;
        }

        private static void tryget_tree(IModelEntity model, out SceneActRunner_Normal runner)
        {
            runner = null;
            // A missing AttackIdle tree or root leaves runner null, which makes move_next turn the
            // model toward the target instead.
            if (!model.actionCollection.TryGet(ActionType.AttackIdle, ActionPhase.Normal, out var source)) { return; }
            var tree = source.root;
            if (tree == null) { return; }

            runner = new SceneActRunner_Normal(tree);
            runner.SetEntity(model);
            runner.Enter();
        }

        private static void move_next(Context ctx, CpxInput input)
        {
            var model = input.GetEntity<IModelEntity>();
            if (ctx.status != CompStatus.RUNING) { return; }

            // The skill lookup comes first on every update, so the idle tree is cut off as soon as
            // a skill becomes available.
            if (tryget_skill(ctx, model))
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }

            if (ctx.runner != null)
            {
                ctx.runner.Tick(input.now);
                // A finished idle tree is exited and started again, so it loops for as long as no
                // skill is found.
                if (ctx.runner.Done)
                {
                    ctx.clear_tree();
                    tryget_tree(model, out ctx.runner);
                }
            }
            else if (model.data is Aux_Npc) { model.LookAt(ctx.target); }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);

            move_next(ctx, input);

            return ctx.status.Get();
        }

        private sealed class Context : RpxContext
        {
            internal SceneActRunner_Normal runner;
            internal IModelEntity          target;

            internal void clear_tree()
            {
                if (runner != null)
                {
                    runner.Exit();
                    runner = null;
                }
            }

            protected override void Clean()
            {
                clear_tree();
                target = null;
            }
        }
    }
}
