/*
 * Finishes immediately: OnStart sets the shared zero context to SUCCESS and every update reports
 * SUCCESS. No state is kept for the run beyond that status.
 */
#region using

using pure.stateMachine.machine;
using pure.behavior;
using pure.database.tree;

#endregion

namespace game.ai.machine
{
    public class HostAct_SetTaskStatus : CpxAction
    {
        #region fields

        #region inputFields

        #region dataFields

        public CompStatus value;

        #endregion

        #endregion

        #endregion

        #region methods

        #region init

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            base.GetContext<RpxZero>(input).status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }

        #endregion

        #endregion
    }
}
