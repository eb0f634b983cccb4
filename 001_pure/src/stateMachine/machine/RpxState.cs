/*
 * Base for runtime states, each wrapping a CpxState definition that supplies priority, name and
 * transitions. UpdateTransition, called by subclasses, tries the state's own transitions and then
 * the machine's any state, stopping at the first switch the machine accepts.
 */
using pure.database.tree;
using System;

namespace pure.stateMachine.machine
{
    public abstract class RpxState : RpxCore
    {
        public CpxState source { get; private set; }

        internal virtual int priority
        {
            get
            {
                if (source != null)
                    return source.priority;
                // Without a definition the state reports -1000.
                return -1000;
            }
        }

        internal string stateName
        {
            get
            {
                if (source != null)
                    return source.stateName;
                return string.Empty;
            }
        }

        public CpxTransition[] transitions => source?.transitions;

        internal RpxState SetSource(CpxState value)
        {
            this.source = value;
            return this;
        }

        public override void Enter()
        {

        }

        protected virtual bool UpdateTransition(double now, CpxTransition.CheckMode mode)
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

                for (int i = 0; i < transitions.Length; i++)
                {
                    CpxTransition trans = transitions[i];
                    transitionContext.transtion = trans;
                    // A transition counts only when its check mode shares a bit with the requested
                    // mode and its condition holds; if the machine refuses the switch, the loop
                    // moves on to the next transition.
                    if ((mode & trans.checkMode) != 0 &&
                        trans.IsValidate(transitionContext) &&
                        this.machine.ChangeState(trans.destiny, trans))
                        return true;
                }

                var anyState = this.machine?.anyState;
                // The any state is tried after the state's own transitions, but not from the any
                // state itself.
                if (anyState != null && anyState != this)
                {
                    if (anyState.UpdateTransition(now, mode))
                        return true;
                }
                return false;
            }
            catch (Exception e)
            {
                pure.utils.debug.GlobalLogger.Error(e);
                // An exception is logged and reported as true, so callers stop handling this
                // update as though a switch had happened.
                return true;
            }
        }

        public override void Exit()
        {
            source = null;
            base.Exit();
        }

        protected CpxTransition GetTransitionAt(int index)
        {
            if (transitions == null) return null;
            var len = transitions.Length;
            if (index < 0 || index >= len) return null;
            return transitions[index];
        }

        protected virtual double currentTime => entity.time.time;
    }
}
