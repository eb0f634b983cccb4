/*
 * Decorator nodes that wrap the first child of a behavior tree node and turn its results into
 * their own: a random gate, a delay, a repeat count, repeat-until and an endless loop. Each keeps
 * its run state in a context that GetContext fetches from input, and sets a CompStatus in OnStart,
 * which BehaviorTree.Update calls while the node is idle. OnUpdate ends by mapping that status to
 * a BehaviorStatus with Get. When the child finishes a run, the decorator either stops it, ending
 * that run for good, or resets it so it can run again.
 */
using System;
using pure.database.tree;

namespace pure.behavior
{
    // Runs its first child when a roll from GetRandom is below probability and fails otherwise.
    // Without a child a passed roll is a success.
    public abstract class BehaviorDeco_Random<T1, T2> : BehaviorTree<T1, T2>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
    {
        /// <summary>
        /// Compared with the roll using strict less-than: with probability 0.3, a roll of 0.25 lets
        /// the child run, and a roll of 0.3 or more makes the node fail.
        /// </summary>
        public float probability;

        protected abstract float GetRandom(T1 input);

        protected sealed override void OnStart(T1 input, T2 output)
        {
            // The roll is taken once per run, in OnStart, so a child that is still running is not
            // rolled for again on later updates.
            GetContext<DefaultContext>(input).status = GetRandom(input) < probability ? CompStatus.RUNING : CompStatus.FAILURE;
        }

        protected sealed override BehaviorStatus OnUpdate(T1 input, T2 output)
        {
            var ctx = GetContext<DefaultContext>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                // With no child, a passed roll settles as Success on the first update.
                var res = numChildren == 0 ? BehaviorStatus.Success : GetChildAt(0).Update(input, output);
                if (res == BehaviorStatus.Running) return res;
                // A finished child is stopped before its result is stored.
                if (numChildren > 0) GetChildAt(0).Stop(input, output);
                ctx.status = res == BehaviorStatus.Success ? CompStatus.COMPLETE : CompStatus.FAILURE;
            }
            // After COMPLETE or FAILURE, later updates return the stored result without touching
            // the child.
            return ctx.status.Get();
        }
    }

    // Waits duration plus randomRange times a roll from GetRandom, measured on input.now, then
    // runs its first child, or succeeds when it has none.
    public abstract class BehaviorDeco_Wait<T1, T2> : BehaviorTree<T1, T2>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
    {
        private sealed class Context : BTContext
        {
            /// <summary>
            /// The input.now value when the wait began.
            /// </summary>
            internal double start;
            /// <summary>
            /// The drawn wait length, in the same units as input.now.
            /// </summary>
            internal double wait;
        }

        public float duration;
        public float randomRange;

        protected abstract float GetRandom(T1 input);

        /// <summary>
        /// Lets a subclass overwrite the stored status; with COMPLETE or FAILURE, the next OnUpdate
        /// returns that result.
        /// </summary>
        protected void SetStatus(T1 input, CompStatus status)
        {
            GetContext<Context>(input).status = status;
        }

        protected sealed override void OnStart(T1 input, T2 output)
        {
            var ctx = GetContext<Context>(input);
            ctx.start = input.now;
            // For example, duration 2, randomRange 1 and a roll of 0.5 give a wait of 2.5.
            ctx.wait = duration + randomRange * GetRandom(input);
            ctx.status = CompStatus.WAIT;
        }

        /// <summary>
        /// Unlike the other decorators, this method is not sealed, so subclasses may override it.
        /// </summary>
        protected override BehaviorStatus OnUpdate(T1 input, T2 output)
        {
            var ctx = GetContext<Context>(input);
            // The test uses >=, so a wait of 0 ends on the first update, and the child is then
            // updated in that same call.
            if (ctx.status == CompStatus.WAIT && input.now - ctx.start >= ctx.wait)
            {
                ctx.status = numChildren == 0 ? CompStatus.COMPLETE : CompStatus.RUNING;
            }
            if (ctx.status == CompStatus.RUNING)
            {
                var res = GetChildAt(0).Update(input, output);
                if (res == BehaviorStatus.Running) return res;
                GetChildAt(0).Stop(input, output);
                ctx.status = res == BehaviorStatus.Success ? CompStatus.COMPLETE : CompStatus.FAILURE;
            }
            return ctx.status.Get();
        }
    }

    // Reruns its first child, resetting it after each finished run, for a loop count drawn between
    // minLoops and maxLoops; zero or less means no limit. The last run's result is the result.
    public abstract class BehaviorDeco_Repeat<T1, T2> : BehaviorTree<T1, T2>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
    {
        private sealed class Context : BTContext
        {
            internal int loops;
            internal int maxLoops;
        }

        public int minLoops;
        public int maxLoops;

        protected abstract Random GetRandom(T1 input);

        protected sealed override void OnStart(T1 input, T2 output)
        {
            if (numChildren == 0)
            {
                // This is thrown on the node's first update, because Update calls OnStart.
                throw new Exception("the number children is 0");
            }
            var ctx = GetContext<Context>(input);
            ctx.loops = 0;
            // Random.Next excludes its upper bound, so the + 1 makes maxLoops reachable: min 2 and
            // max 4 give 2, 3 or 4. If maxLoops is not above minLoops, minLoops is used as it is.
            ctx.maxLoops = maxLoops > minLoops ? GetRandom(input).Next(minLoops, maxLoops + 1) : minLoops;
            // int.MaxValue marks the unlimited case, which the loop below checks for.
            if (ctx.maxLoops <= 0) ctx.maxLoops = int.MaxValue;
            ctx.status = CompStatus.RUNING;
        }

        protected sealed override BehaviorStatus OnUpdate(T1 input, T2 output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status != CompStatus.RUNING) return ctx.status.Get();
            var child = GetChildAt(0);
            // With a limit, one update can run several child runs: a child that succeeds at once,
            // with 3 loops, finishes all three runs in this call.
            while (true)
            {
                var status = child.Update(input, output);
                if (status == BehaviorStatus.Running) return status;
                // Each finished run counts once, whether it succeeded or failed.
                if (++ctx.loops >= ctx.maxLoops)
                {
                    child.Stop(input, output);
                    ctx.status = status == BehaviorStatus.Success ? CompStatus.COMPLETE : CompStatus.FAILURE;
                    return status;
                }
                // The child's run state in workData is reset for it and its descendants, so the
                // next Update begins a new run.
                child.Reset(input, output);
                // With no limit, the next run starts on the next update.
                if (ctx.maxLoops == int.MaxValue) return BehaviorStatus.Running;
            }
        }
    }

    // Updates its first child once per update and resets it after each run until the run gives the
    // wanted result; then it succeeds.
    public abstract class BehaviorDeco_Until<T1, T2> : BehaviorTree<T1, T2>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
    {
        /// <summary>
        /// The child result that ends the retries; any other finished result resets the child.
        /// </summary>
        protected abstract BehaviorStatus until { get; }

        protected sealed override void OnStart(T1 input, T2 output)
        {
            if (numChildren == 0)
            {
                throw new Exception("the number children is 0");
            }
            GetContext<DefaultContext>(input).status = CompStatus.RUNING;
        }

        protected sealed override BehaviorStatus OnUpdate(T1 input, T2 output)
        {
            var ctx = GetContext<DefaultContext>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                var child = GetChildAt(0);
                var status = child.Update(input, output);
                // Only one child run happens per update, unlike Repeat.
                if (status == until)
                {
                    child.Stop(input, output);
                    // The node succeeds when the wanted result arrives, even when that result is
                    // Failure.
                    ctx.status = CompStatus.COMPLETE;
                }
                else if (status != BehaviorStatus.Running)
                {
                    child.Reset(input, output);
                }
            }
            return ctx.status.Get();
        }
    }

    /// <summary>
    /// Retries the child until one of its runs succeeds.
    /// </summary>
    public abstract class BehaviorDeco_UntilSucess<T1, T2> : BehaviorDeco_Until<T1, T2>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
    {
        protected sealed override BehaviorStatus until => BehaviorStatus.Success;
    }

    /// <summary>
    /// Retries the child until one of its runs fails.
    /// </summary>
    public abstract class BehaviorDeco_UntilFailure<T1, T2> : BehaviorDeco_Until<T1, T2>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
    {
        protected sealed override BehaviorStatus until => BehaviorStatus.Failure;
    }

    // Keeps its first child running for ever: a finished child is reset and rerun on the next
    // update, and the node itself always reports Running.
    public abstract class BehaviorDeco_NeverStop<T1, T2> : BehaviorTree<T1, T2>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
    {
        protected sealed override void OnStart(T1 input, T2 output)
        {
            // Storing RUNING means later Update calls skip OnStart.
            GetContext<DefaultContext>(input).status = CompStatus.RUNING;
        }

        protected sealed override BehaviorStatus OnUpdate(T1 input, T2 output)
        {
            // With no child, the node reports Running on every update.
            if (numChildren > 0 && GetChildAt(0).Update(input, output) != BehaviorStatus.Running)
            {
                GetChildAt(0).Reset(input, output);
            }
            return BehaviorStatus.Running;
        }
    }
}
