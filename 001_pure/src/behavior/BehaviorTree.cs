/*
 * Defines the base class for behavior tree nodes and the status types they use. Nodes live in a
 * GenericTreeArray and reach their children through numChildren and GetChildAt. Each node's run
 * state sits in input.workData under treeIndex, so Update, Stop, Reset, Pause and Resume work on
 * that store and not on the node's fields. Update starts an idle node with OnStart and then calls
 * OnUpdate, while Stop, Reset, Pause and Resume walk the whole subtree. Composition nodes, and the
 * parallel node built on them, mark themselves running before their own start hook.
 */
using System;
using pure.database.tree;

namespace pure.behavior
{
    public interface IBehaviorOutput
    {
    }

    public abstract class CompositeContext : BTContext
    {
    }

    public sealed class IndexComponentContext : CompositeContext
    {
        public int index;
    }

    public static class CompStatusExtension
    {
        /// <summary>
        /// WAIT and RUNING both report Running. IDLE is not mapped, so it falls to the default case
        /// and throws.
        /// </summary>
        public static BehaviorStatus Get(this CompStatus status)
        {
            switch (status)
            {
                case CompStatus.WAIT:
                case CompStatus.RUNING:
                    return BehaviorStatus.Running;
                case CompStatus.COMPLETE:
                    return BehaviorStatus.Success;
                case CompStatus.FAILURE:
                    return BehaviorStatus.Failure;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }
    }

    // A node of a loaded tree. Per-run state lives in input.workData at this node's index, so one
    // tree serves many runs.
    public abstract class BehaviorTree<T1, T2> : GenericTreeArray<BehaviorTree<T1, T2>>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
    {
        /// <summary>
        /// BehaviorTree_Parallel skips children whose enabled is false.
        /// </summary>
        public bool enabled = true;

        protected abstract void OnStart(T1 input, T2 output);

        protected abstract BehaviorStatus OnUpdate(T1 input, T2 output);

        protected virtual void OnStop(T1 input, T2 output)
        {
        }

        protected virtual void OnPause(T1 input, T2 output)
        {
        }

        protected virtual void OnResume(T1 input, T2 output)
        {
        }

        /// <summary>
        /// The context is keyed by this node's treeIndex; the new() constraint allows a context
        /// object of type TC to be created.
        /// </summary>
        public TC GetContext<TC>(T1 input) where TC : class, IBTContext, new()
        {
            return input.workData.GetContext<TC>(treeIndex);
        }

        public CompStatus GetStatus(T1 input)
        {
            return input.workData.GetStatus(treeIndex);
        }

        public BehaviorStatus Update(T1 input, T2 output)
        {
            // A node starts on its first Update after being idle, and that same call also runs its
            // first OnUpdate.
            if (GetStatus(input) == CompStatus.IDLE)
                OnStart(input, output);
            return OnUpdate(input, output);
        }

        public void Stop(T1 input, T2 output)
        {
            // OnStop runs before workData.Stop, so it can still read the node's context. The
            // children are stopped after their parent.
            OnStop(input, output);
            input.workData.Stop(treeIndex);
            for (var i = 0; i < numChildren; i++) GetChildAt(i).Stop(input, output);
        }

        public void Reset(T1 input, T2 output)
        {
            // Reset clears run state without calling OnStop.
            input.workData.Reset(treeIndex);
            for (var i = 0; i < numChildren; i++) GetChildAt(i).Reset(input, output);
        }

        public void Pause(T1 input, T2 output)
        {
            // Nodes not started in this run have nothing to pause, nor have their children.
            if (GetStatus(input) == CompStatus.IDLE) return;
            // The parent pauses before its children; the IDLE check above skips a whole subtree
            // that has not started.
            OnPause(input, output);
            for (var i = 0; i < numChildren; i++) GetChildAt(i).Pause(input, output);
        }

        public void Resume(T1 input, T2 output)
        {
            if (GetStatus(input) == CompStatus.IDLE) return;
            OnResume(input, output);
            for (var i = 0; i < numChildren; i++) GetChildAt(i).Resume(input, output);
        }
    }

    // A node typed for a narrower input and output (T3, T4) inside a tree of T1 and T2.
    public abstract class BehaviorActionOverride<T1, T2, T3, T4> : BehaviorTree<T1, T2>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
        where T3 : class, T1
        where T4 : class, T2
    {
        protected abstract void OnStart(T3 input, T4 output);

        protected abstract BehaviorStatus OnUpdate(T3 input, T4 output);

        protected sealed override void OnStart(T1 input, T2 output)
        {
            // If the runtime input or output is not a T3 or T4, these casts throw
            // InvalidCastException.
            OnStart((T3)input, (T4)output);
        }

        protected sealed override BehaviorStatus OnUpdate(T1 input, T2 output)
        {
            return OnUpdate((T3)input, (T4)output);
        }
    }

    public abstract class BehaviorComposition<T1, T2> : BehaviorTree<T1, T2>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
    {
        protected abstract void on_start(T1 input, T2 output);

        protected abstract CompositeContext get_context(T1 input);

        protected abstract BehaviorStatus on_update(T1 input, T2 output);

        protected sealed override void OnStart(T1 input, T2 output)
        {
            // RUNING is set before on_start runs, so on_start sees it and may overwrite it.
            get_context(input).status = CompStatus.RUNING;
            on_start(input, output);
        }

        protected sealed override BehaviorStatus OnUpdate(T1 input, T2 output)
        {
            return on_update(input, output);
        }
    }

    // Ticks every unfinished enabled child each update. It fails at the first failure and succeeds
    // when all have succeeded; the selector variant is the mirror image.
    public abstract class BehaviorTree_Parallel<T1, T2> : BehaviorComposition<T1, T2>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
    {
        private sealed class Context : CompositeContext
        {
            /// <summary>
            /// Finished flags by child index, sized by numChildren in on_start; a finished child is
            /// not updated again.
            /// </summary>
            internal bool[] done;

            protected override void Clean()
            {
                done = null;
            }
        }

        protected virtual bool selector => false;

        protected sealed override void on_start(T1 input, T2 output)
        {
            GetContext<Context>(input).done = new bool[numChildren];
        }

        protected sealed override CompositeContext get_context(T1 input)
        {
            return GetContext<Context>(input);
        }

        protected sealed override BehaviorStatus on_update(T1 input, T2 output)
        {
            var context = GetContext<Context>(input);
            var isRun = false;
            for (var i = 0; i < numChildren; i++)
            {
                var child = GetChildAt(i);
                if (!child.enabled || context.done[i]) continue;
                var res = child.Update(input, output);
                if (res == BehaviorStatus.Running)
                {
                    isRun = true;
                    continue;
                }
                child.Stop(input, output);
                context.done[i] = true;
                // The deciding result is Failure for the plain node and Success for the selector.
                // For example, a plain node with A running and B failing stops B, then A, and
                // fails.
                if ((res == BehaviorStatus.Success) == selector)
                {
                    // The deciding result stops the children still running.
                    for (var j = 0; j < numChildren; j++)
                    {
                        // Children that are already finished or disabled are left alone.
                        if (!context.done[j] && GetChildAt(j).enabled) GetChildAt(j).Stop(input, output);
                    }
                    context.status = res == BehaviorStatus.Success ? CompStatus.COMPLETE : CompStatus.FAILURE;
                    return res;
                }
            }

            // The node reaches this point only when every enabled child finished without a
            // deciding result. With no enabled children at all, a plain node succeeds at once and
            // a selector fails at once.
            if (isRun) return BehaviorStatus.Running;
            context.status = selector ? CompStatus.FAILURE : CompStatus.COMPLETE;
            return selector ? BehaviorStatus.Failure : BehaviorStatus.Success;
        }
    }

    public abstract class BehaviorTree_ParallelSelector<T1, T2> : BehaviorTree_Parallel<T1, T2>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
    {
        protected sealed override bool selector => true;
    }
}
