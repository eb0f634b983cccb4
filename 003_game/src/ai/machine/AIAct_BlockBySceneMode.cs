/*
 * Keeps running while any of the chosen flags is set in the scene manager's special mode, and
 * halts as soon as none is. The check runs on start and on every running update, so a mode missing
 * at start halts at once.
 */
using game.scene;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class AIAct_BlockBySceneMode : CpxAction
    {
        public SceneSpecialMode mode;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var rc = GetContext<RpxZero>(input);
            rc.status = CompStatus.RUNING;
            internal_update(rc);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var rc = GetContext<RpxZero>(input);
            if (rc.status == CompStatus.RUNING)
            {
                internal_update(rc);
            }
            return rc.status.Get();
        }

        private void internal_update(IBTContext ctx)
        {
            if ((SceneManager.specialMode & mode) == 0)
            {
                ctx.status = CompStatus.COMPLETE;
            }
        }

    }
}
