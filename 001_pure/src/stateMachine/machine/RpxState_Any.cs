/*
 * Runtime any state of a machine: it does nothing per update and only offers transitions. Other
 * states fall back to its UpdateTransition after their own, and the machine calls Think to pick a
 * target when switching with no target.
 */
using pure.behavior;
using pure.database.tree;
using pure.ticker;
using System;

namespace pure.stateMachine.machine
{
    sealed class RpxState_Any : RpxState
    {
        public override void UpdateNow(double now)
        {

        }

        internal CpxState Think(double now)
        {
            TransitionContext transitionContext = new TransitionContext()
            {
                now = now,
                control = this.controller,
                machine = this.machine,
                entity = this.entity,
                state = this,
            };
            // Think ignores check modes and returns the destination of the first valid transition,
            // or null when none holds.
            for (int i = 0; i < transitions.Length; i++)
            {
                CpxTransition trans = GetTransitionAt(i);
                transitionContext.transtion = trans;
                if (trans == null || !trans.IsValidate(transitionContext)) continue;
                return trans.destiny;
            }
            return default;
        }

        protected override bool UpdateTransition(double now, CpxTransition.CheckMode mode)
        {
            try
            {
                if (transitions == null) return false;
                TransitionContext transitionContext = new TransitionContext()
                {
                    now = now,
                    control = this.controller,
                    machine = this.machine,
                    entity = this.entity,
                    state = this,
                };

                CpxState currCpxState = this.machine.currentState?.source;

                for (int i = 0; i < transitions.Length; i++)
                {
                    CpxTransition trans = transitions[i];
                    if ((mode & trans.checkMode) == 0) continue;
                    // A one-way locked transition is skipped when its destination can reach the
                    // current state, as decided by the destination's CanReach.
                    if (trans.onewayLock && trans.destiny.CanReach(currCpxState)) continue;
                    transitionContext.transtion = trans;
                    if (trans.IsValidate(transitionContext) &&
                        this.machine.ChangeState(trans.destiny, trans))
                        return true;
                }

                return false;
            }
            catch (Exception e)
            {
                pure.utils.debug.GlobalLogger.Error(e);
                // As in the base class, an error is logged and treated as a switch.
                return true;
            }
        }

        public override void Exit()
        {
            base.Exit();
            // Returns itself to its pool; Release does nothing unless the object came from
            // RpxPool.
            RpxPool<RpxState_Any>.Release(this);
        }
    }
}
