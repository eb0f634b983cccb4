/*
 * Tree action that sets the run's maximum hit count. It uses count when the Self flag is set, plus
 * the Buff's TargetLimite value truncated to an int when the Buff flag is set. Example: with both
 * flags, count 2 and a buff of 1.7, the limit is 3; with neither flag it is 0.
 */
using pure.behavior;
using pure.database.tree;

namespace game.ai.firefx
{
    public sealed class FireFxAct_SetTargetLimite : FirefxAction
    {
        public BuffPropertySource source;
        public int count;
        
        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            int v = 0;
            if ((source & BuffPropertySource.Self) != 0)
            {
                v = count;
            }
            if ((source & BuffPropertySource.Buff) != 0)
            {
                v += (int)input.fxSource.getBuffProperty((int)BuffProperty.MaxHitTarget);
            }

            input.maxHit = v;
            context.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
