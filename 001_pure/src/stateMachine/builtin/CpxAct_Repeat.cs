/*
 * Reruns the first child of this action, resetting it after each finished run, until a loop count
 * is reached. OnStart must run first, since it clears the counter and marks the context as
 * running. OnUpdate then drives the child, and it can go through several child runs in a single
 * call.
 */
using pure.behavior;
using pure.database.tree;
using System;
using pure.stateMachine.machine;
using pure.utils.debug;

namespace pure.stateMachine.builtin
{
    public sealed class CpxAct_Repeat : CpxAction
    {
        /// <summary>
        /// Fetched through GetContext for the given input. loops counts finished child runs, not
        /// update calls.
        /// </summary>
        private sealed class Context : RpxContext
        {
            internal int loops;
        }

        /// <summary>
        /// Gets or sets the maximum loops.
        /// UNITY: Max Loops
        /// </summary>
        public int maxLoops;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            if (numChildren == 0) {
                throw new Exception("the number children is 0");
            }
            if (numChildren > 1) {
                GlobalLogger.Error($"number children {numChildren} > 1, only first only is working");
            }
            var ctx = GetContext<Context>(input);
            ctx.loops = 0;
            ctx.status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            // Zero or negative means no limit: maxLoops 0 becomes Int32.MaxValue, and the child
            // runs at most once per call.
            var maxLoops = this.maxLoops <= 0 ? Int32.MaxValue : this.maxLoops;
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING) {
                var child = GetChildAt(0);
                while (true) {
                    var status = child.Update(input, output);
                    if (status == BehaviorStatus.Running) {
                        return status;
                    }
                    // Only finished runs are counted. With maxLoops 3 and a child that finishes
                    // every time, runs 1 and 2 are reset and rerun within this call, and run 3's
                    // Success or Failure becomes this node's result.
                    if (++ctx.loops >= maxLoops) {
                        return status;
                    }
                    // Prepares the child for its next run; with no limit, that run starts on the
                    // next update call.
                    child.Reset(input, output);
                    if (this.maxLoops <= 0) {
                        return BehaviorStatus.Running;
                    }
                }
            } else {
                return ctx.status.Get();
            }
        }
    }
}
