/*
 * Completes at once with SUCCESS and logs an error message every time it starts; updates also
 * report SUCCESS.
 */
#region using

using pure.stateMachine.machine;
using UnityEngine;
using pure.behavior;

#endregion

namespace game.ai.machine
{
    public class HostAct_ResetAutoMode : CpxAction
    { 
        #region methods

        #region init

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            base.GetContext<RpxZero>(input).status = pure.database.tree.CompStatus.COMPLETE;
            Debug.LogError("is server function");
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
        #endregion

        #endregion
    }
}
