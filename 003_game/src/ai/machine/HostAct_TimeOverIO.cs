/*
 * Checks how long the entity has gone without an operation. It succeeds when that idle time passes
 * the configured comparison and fails otherwise.
 */
#region using

using game.ai.entity;
using game.manager;
using game.mono.mono;
using pure.utils.enumeration;
using pure.utils.mathTools;
using pure.stateMachine.machine;
using pure.database.tree;
using pure.behavior;

#endregion

namespace game.ai.machine
{
    public class HostAct_TimeOverIO : CpxAction
    {
        #region fields

        #region inputFields

        #region dataFields
        /// <summary>
        /// When true, the scene's auto setting supplies the threshold through timeBackAuto, and
        /// duration is used only when no setting is available.
        /// </summary>
        public bool usrPlaceSetting;
        public float duration;
        public ValueCompareType compare;
        #endregion
        
        #endregion
        
        #endregion

        #region methods

        #region init

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            base.GetContext<RpxZero>(input).status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = base.GetContext<RpxZero>(input);
            IModelEntity model = input.entity as IModelEntity;
            // Entities that are not models pass straight through with SUCCESS.
            if (model == null)
            {
                ctx.status = CompStatus.COMPLETE;
                return BehaviorStatus.Success;
            }

            // Elapsed time since the last recorded operation. For example, an operation at 100 and
            // a current time of 130 give 30, which is then compared against the threshold using
            // the chosen compare type.
            double time = input.now - model.operation.lastOptTime.time;

            double cp = duration;
            if (usrPlaceSetting)
            {
                var set = SceneCenter.autoSetting;
                if (set)
                {
                    cp = set.timeBackAuto;
                }
            }
            
            if (!time.Compare(cp, compare))
            {
                return BehaviorStatus.Failure;
            }
            return BehaviorStatus.Success;
        }
        #endregion

        #endregion
    }
}
