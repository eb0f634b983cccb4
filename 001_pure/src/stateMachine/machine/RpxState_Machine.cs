/*
 * State that runs a nested machine. Enter takes a child RpxMachine from the pool at the parent's
 * layer, linked to the same entity and controller, with the enclosing machine as its machine. Each
 * update runs the child first and then this state's Run transitions, and Exit tears the child
 * down.
 */
using pure.database.tree;
using pure.ticker;

namespace pure.stateMachine.machine
{
    sealed class RpxState_Machine : RpxState
    {
        internal RpxMachine childMachine { get; private set; }

        public override void Enter()
        {
            base.Enter();
            var ms = (CpxState_Machine)this.source;
            childMachine = RpxMachine.Get(ms.machine);
            childMachine.Set(this.entity, this.machine, this.controller);
            childMachine.layer = this.machine.layer;
            childMachine.Enter();
        }

        public override void UpdateNow(double now)
        {
            childMachine.UpdateNow(now);
            UpdateTransition(now, CpxTransition.CheckMode.Run);
        }

        public override void Exit()
        {
            if (childMachine != null)
            {
                childMachine.Exit();
                childMachine = null;
            }
            base.Exit();
        }
    }
}
