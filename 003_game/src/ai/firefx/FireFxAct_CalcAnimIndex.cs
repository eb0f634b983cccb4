/*
 * Tree action that asks the skill bridge which animation index to use and writes it to
 * output.actionIndex. When the runner has no skill, the node stays pending and does not succeed.
 */
using game.lua;
using pure.behavior;
using pure.database.tree;

namespace game.ai.firefx
{
    public sealed class FireFxAct_CalcAnimIndex : FirefxAction
    {
        public float interval;
        public int maxActions;

        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            if (input.ctrl.skill == 0)//如果没有用到
            {
                context.status = CompStatus.WAIT;
                return;
            }

            // Clamps the settings on the node itself: a maxActions below 1 becomes 1, and an
            // interval of 0.2 becomes 0.5.
            if (maxActions <= 0)
                maxActions = 1;
            if (interval < 0.5f)
                interval = 0.5f;
            output.actionIndex = BridgeSkillUtils.CalcAnimIndex(input.host.id, input.fxSource, interval, maxActions);

            context.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            return context.status != CompStatus.WAIT ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
    }
}
