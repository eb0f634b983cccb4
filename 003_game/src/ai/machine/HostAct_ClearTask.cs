/*
 * Clears the current host task through HostTaskManager as soon as it starts and succeeds in the
 * same step; updates also report SUCCESS.
 */
#region using

using pure.stateMachine.machine;
using pure.behavior;
using pure.database.tree;

#endregion

namespace game.ai.machine
{
    public class HostAct_ClearTask : CpxAction
    { 

        #region methods

        #region init

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var context = base.GetContext<RpxZero>(input);
            context.status = CompStatus.COMPLETE;
            HostTaskManager.ClearTask();
        }

        #endregion

        #region other

        #region run
        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
        #endregion

        #endregion

        #endregion
    }
}
