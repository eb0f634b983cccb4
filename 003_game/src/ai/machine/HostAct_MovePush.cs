/*
 * Moves the host with a PushMoveRunner for as long as the node runs. OnStart binds the entity and
 * its speed, turns on animator updates, passes get_destiny as the destination source and enters
 * the runner. Each update advances the runner with input.now, and Clean exits it.
 */
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using UnityEngine;
using game.ai.entity;
using game.ai.runner;

namespace game.ai.machine
{
    public class HostAct_MovePush: CpxAction
    {
        #region Inner class(es)

        private class Context : RpxContext
        {
            #region Interface(s)
            
            protected override void Clean()
            {
                base.Clean();
                clear();
            }

            #endregion

            private void clear()
            {
                runner.Exit();
            }

            #region Data
            
            public readonly PushMoveRunner runner = new PushMoveRunner();
            
            #endregion
        }
        
        #endregion

        #region Interface(s)
        
        private static bool get_destiny(IModelEntity entity, out Vector3 dst)
        {
            dst = Vector3.zero;
            RpxController rpx = entity.runtimeController;
            // A missing controller, blackboard or key returns false with dst left at zero.
            // BB_DESTINY is read fresh on each call, so a destination changed after start is seen
            // by later calls.
            if (rpx == null) return false;
            Blackboard bb = rpx.blackboard;
            if (bb == null) return false;
            return bb.TryGet(AIMachineParameter.BB_DESTINY, out dst);
        }

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            IModelEntity model = input.GetEntity<IModelEntity>();
            Context ctx = GetContext<Context>(input);
            ctx.status = CompStatus.RUNING;
            ctx.runner.SetEntity(model, model.speed)
                .SetUpdateAnimator(true)
                .SetGetDestinyCallBack(get_destiny)
                .Enter();
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            Context ctx = GetContext<Context>(input);
            ctx.runner.Update(input.now);
            // Always Running, so this node never finishes on its own; Clean exits the runner.
            return BehaviorStatus.Running;
        }

        #endregion

        #region Data

        /**
        * @brief recover notify when the entity was jumping over pushFrame.
        */
        public float notifyInterval = 0.1f;

        public float forcast = 0.1f;

        public string notifier;
        
        #endregion
    }
}
