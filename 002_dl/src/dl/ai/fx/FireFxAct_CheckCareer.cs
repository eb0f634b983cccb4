/*
 * Fire-effect condition that compares the host's career with careerId. The node is Done when the
 * match result equals value and Inherit otherwise; for example, value false with a different
 * career gives Done.
 */
namespace dl.ai.fx
{
    using game.ai.firefx;
    using pure.behavior;
    using pure.database.tree;

    public sealed class FireFxAct_CheckCareer : FirefxAction
    {
        public int careerId;
        /// <summary>
        /// 输入值
        /// </summary>
        public bool value;

        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            var c = GetContext<DefaultContext>(input);
            c.status = CompStatus.COMPLETE;
            var src = input.host.data.careerId == careerId;
            c.status = src == value ? CompStatus.COMPLETE : CompStatus.FAILURE;
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            var c = GetContext<DefaultContext>(input);
            return c.status.Get();
        }
    }
}
