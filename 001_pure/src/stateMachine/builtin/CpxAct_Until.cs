/*
 * Reruns a single child once per update and lets each subclass decide, from the child's status,
 * whether to keep waiting, reset the child for another run, or finish. OnStart must run first,
 * since it marks the context as running. Once Check answers Done, the context is set to complete
 * and later updates no longer touch the child. CpxAct_UntilFailure and CpxAct_UntilSuccess differ
 * only in which child result ends the loop and which one restarts it.
 */
using System;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using pure.utils.debug;

namespace pure.stateMachine.builtin
{
    /// <summary>
    /// Base class for Until* tasks.
    /// </summary>
    public abstract class CpxAct_Until : CpxAction
    {
        /// <summary>
        /// Answer from Check: Running leaves the child as it is, Reset restarts it for the next
        /// update, and Done ends this node.
        /// </summary>
        protected enum UntilStatus
        {
            Reset,
            Running,
            Done
        }

        /// <summary>
        /// Check the until status.
        /// </summary>
        /// <param name="ctx"> The child status.</param>
        /// <returns>Continue or stop</returns>
        protected abstract UntilStatus Check(BehaviorStatus ctx);

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            if (numChildren == 0) {
                throw new Exception("the number children is 0");
            }
            if (numChildren > 1) {
                GlobalLogger.Error($"number children {numChildren} > 1, only first only is working");
            }
            // The node keeps no counter, so only the status field of this context is used.
            var ctx = GetContext<RpxZero>(input);
            ctx.status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<RpxZero>(input);
            if (ctx.status == CompStatus.RUNING) {
                var child = GetChildAt(0);
                // As in a repeat node with no limit, the child runs at most once per call, so a
                // child that finishes every time takes one update per run.
                var status = child.Update(input, output);
                switch (Check(status)) {
                    case UntilStatus.Running: break;
                    case UntilStatus.Reset:
                        // The reset child does not run again until the next OnUpdate, and this
                        // call still returns the context's running status.
                        child.Reset(input, output);
                        break;
                    case UntilStatus.Done:
                        ctx.status = CompStatus.COMPLETE;
                        break;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            // Every branch ends here, so the result always comes from the context status and never
            // directly from the child's status.
            return ctx.status.Get();
        }
    }

    /// <summary>
    /// Repeats the execution of its child task until it fails and also returns success. Note that it will constantly execute the child until
    /// it fails, which can have unintended side effects. It is strongly recommended that a conditional task return failure after a finite period
    /// of time as a fail safe.
    /// UNITY:  Repeats the execution of its child task until it fails and also returns success. Note that it will constantly execute the child until
    /// it fails, which can have unintended side effects. It is strongly recommended that a conditional task return failure after a finite period
    /// of time as a fail safe.
    /// </summary>
    public class CpxAct_UntilFailure : CpxAct_Until
    {
        protected override UntilStatus Check(BehaviorStatus ctx)
        {
            switch (ctx) {
                case BehaviorStatus.Running: return UntilStatus.Running;
                // A failed child ends the loop and a successful one is reset. For example,
                // Success, Success, Failure takes three updates and completes on the third.
                case BehaviorStatus.Failure: return UntilStatus.Done;
                case BehaviorStatus.Success: return UntilStatus.Reset;
                default: throw new ArgumentOutOfRangeException();
            }
        } 
    }

    /// <summary>
    /// Repeats the execution of its child task until it succeeds and also returns success.
    /// UNITY: Repeats the execution of its child task until it succeeds and also returns success. Note that it will constantly execute the child until
    /// it succeeds, which can have unintended side effects. It is strongly recommended that a conditional task return failure after a finite period
    /// of time as a fail safe.
    /// </summary>
    public class CpxAct_UntilSuccess : CpxAct_Until
    {
        protected override UntilStatus Check(BehaviorStatus ctx)
        {
            switch (ctx) {
                case BehaviorStatus.Running: return UntilStatus.Running;
                // The mirror of the failure case: Success finishes and Failure restarts the child.
                case BehaviorStatus.Success: return UntilStatus.Done;
                case BehaviorStatus.Failure: return UntilStatus.Reset;
                default: throw new ArgumentOutOfRangeException();
            }
        } 
    }
}
