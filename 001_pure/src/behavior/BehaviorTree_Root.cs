/*
 * Provides behaviour-tree composites: a root that ticks every enabled child on each update, a
 * sequence that steps through children until one fails, and a selector that steps through children
 * until one succeeds. Per-run state lives outside the nodes in BtWorkData, an array with one
 * IBTContext slot per node. The root pools BtWorkData objects on a locked stack and sizes them by
 * counting every node once. BTContext records a status and runs Clean only when the status was set
 * to something other than IDLE since the last reset or stop.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using pure.database.tree;
using pure.utils.debug;

namespace pure.behavior
{
    public abstract class BehaviorTree_Root<T1, T2> : BehaviorTree<T1, T2>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
    {
        private int _countAll = -1;
        private readonly Stack<BtWorkData> _stack = new Stack<BtWorkData>();

        /// <summary>
        /// Children whose status is FAILURE are skipped. A child whose status is COMPLETE is not
        /// updated but clears isSuccess. Every other child is updated. isSuccess stays true only
        /// while no child is complete, succeeding or running, and the last line maps true to
        /// Failure. Example with three children: the first has status FAILURE and is skipped, the
        /// second returns Success and is stopped, the third returns Failure and is stopped, so the
        /// result is Success. If the second had returned Running, the result would be Running.
        /// </summary>
        public static BehaviorStatus UpdateAsRoot(BehaviorTree<T1, T2> node, T1 input, T2 output)
        {
            var isRun = false;
            var isSuccess = true;
            for (var i = 0; i < node.numChildren; i++)
            {
                var child = node.GetChildAt(i);
                if (child.enabled)
                {
                    var status = child.GetStatus(input);
                    if (status == CompStatus.COMPLETE)
                    {
                        isSuccess = false;
                    }
                    else if (status != CompStatus.FAILURE)
                    {

                        var res = child.Update(input, output);
                        switch (res)
                        {
                            case BehaviorStatus.Success:
                                child.Stop(input, output);
                                isSuccess = false;
                                break;
                            case BehaviorStatus.Running:
                                isRun = true;
                                isSuccess = false;
                                break;
                            case BehaviorStatus.Failure:
                                child.Stop(input, output);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }

            return isRun ? BehaviorStatus.Running : isSuccess ? BehaviorStatus.Failure : BehaviorStatus.Success;
        }

        private void ensure_count_all()
        {
            // Double-checked under the stack lock, so the count is computed once. If Foreach
            // throws, the error is logged and rethrown and _countAll stays -1, so the next call
            // tries again.
            if (_countAll == -1)
            {
                lock (_stack)
                {
                    if (_countAll == -1)
                    {
                        var count = 0;
                        try
                        {
                            Foreach((v) => { count++; }, true);
                        }
                        catch (Exception e)
                        {
                            GlobalLogger.Error($"tree enusource coun fail : {treeSourceKey} \n{e}");
                            throw;
                        }

                        _countAll = count;
                    }
                }
            }
        }

        public BtWorkData GetWorkData()
        {
            ensure_count_all();
            lock (_stack)
            {
                // Reuses a pooled instance when one is available. Otherwise it allocates a new one
                // with one slot per counted node.
                return _stack.Count == 0 ? new BtWorkData(_countAll) : _stack.Pop();
            }
        }

        public void BackWorkData(BtWorkData ele)
        {
            ensure_count_all();
            if (ele == null)
            {
                return;
            }

            // Rejects work data sized for a different tree. For example, an array of 12 slots
            // returned to a tree that counted 10 nodes throws.
            if (ele.Count != _countAll)
            {
                throw new Exception($"Queue.length {ele.Count} not match the tree's cound all {_countAll}");
            }

            lock (_stack)
            {
                // Compares only against the top of the stack, so it catches the same object being
                // returned twice in a row.
                if (_stack.Count > 0 && ReferenceEquals(_stack.Peek(), ele))
                {
                    GlobalLogger.Error("Internal error. Trying to destroy object that is already released to pool.");
                    return;
                }

                // Contexts are reset before pooling, so the next GetWorkData caller starts with
                // every node IDLE.
                ele.Reset();
                _stack.Push(ele);
            }
        }

        /// <summary>
        /// Marks the root's own context as RUNING when it starts.
        /// </summary>
        protected sealed override void OnStart(T1 input, T2 output) { GetContext<DefaultContext>(input).status = CompStatus.RUNING; }

        protected sealed override BehaviorStatus OnUpdate(T1 input, T2 output)
        {
            return UpdateAsRoot(this, input, output);
        }
    }

    public abstract class BehaviorTree_Sequence<T1, T2> : BehaviorComposition<T1, T2>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
    {
        protected sealed override void on_start(T1 input, T2 output)
        {
            GetContext<IndexComponentContext>(input).index = 0;
        }

        protected sealed override CompositeContext get_context(T1 input)
        {
            return GetContext<IndexComponentContext>(input);
        }

        protected sealed override BehaviorStatus on_update(T1 input, T2 output)
        {
            var context = GetContext<IndexComponentContext>(input);
            // The index lives in the per-run context, so a child that returns Running is resumed
            // at the same index on the next tick. With children A, B and C: A succeeds and the
            // index becomes 1, then B runs and Running is returned; the next update starts at B.
            // Disabled children are skipped.
            while (context.index < numChildren)
            {
                BehaviorTree<T1, T2> child = GetChildAt(context.index);
                if (!child.enabled)
                {
                    context.index++;
                    continue;
                }

                var res = child.Update(input, output);
                switch (res)
                {
                    case BehaviorStatus.Running:
                        return res;
                    case BehaviorStatus.Success:
                        child.Stop(input, output);
                        context.index++;
                        break;
                    case BehaviorStatus.Failure:
                        child.Stop(input, output);
                        context.status = CompStatus.FAILURE;
                        return res;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Reached when every enabled child has succeeded, or immediately when there are no
            // enabled children. In both cases the result is Success.
            context.status = CompStatus.COMPLETE;
            return BehaviorStatus.Success;
        }
    }

    public abstract class BehaviorTree_SequenceSelector<T1, T2> : BehaviorComposition<T1, T2>
        where T1 : class, IBehaviorInput
        where T2 : class, IBehaviorOutput
    {
        protected sealed override void on_start(T1 input, T2 output)
        {
            GetContext<IndexComponentContext>(input).index = 0;
        }

        protected sealed override CompositeContext get_context(T1 input)
        {
            return GetContext<IndexComponentContext>(input);
        }

        protected sealed override BehaviorStatus on_update(T1 input, T2 output)
        {
            var context = GetContext<IndexComponentContext>(input);
            // Mirrors the sequence with the outcomes swapped. The first child to succeed ends the
            // walk with Success, failures advance the index, and running out of children gives
            // Failure, including when there are no enabled children.
            while (context.index < numChildren)
            {
                BehaviorTree<T1, T2> child = GetChildAt(context.index);
                if (!child.enabled)
                {
                    context.index++;
                    continue;
                }

                var res = child.Update(input, output);
                switch (res)
                {
                    case BehaviorStatus.Running:
                        return res;
                    case BehaviorStatus.Success:
                        child.Stop(input, output);
                        context.status = CompStatus.COMPLETE;
                        return res;
                    case BehaviorStatus.Failure:
                        child.Stop(input, output);
                        context.index++;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            context.status = CompStatus.FAILURE;
            return BehaviorStatus.Failure;
        }
    }

    [PublicAPI]
    public sealed class BtWorkData
    {
        private IBTContext[] _context;

        public int Count => _context.Length;

        public BtWorkData(int maxCount)
        {
            _context = new IBTContext[maxCount];
        }

        /// <summary>
        /// Creates the node's context lazily on first request. If the slot already holds a context
        /// of a different type, it throws, and an index outside the array throws as well.
        /// </summary>
        public T GetContext<T>(int node) where T : class, IBTContext, new()
        {
            assert_code(node);
            var context = _context[node];
            if (context != null && !(context is T))
            {
                throw new Exception($"node {node} {context} is not {typeof(T)}");
            }

            if (!(context is T res))
            {
                res = new T();
                _context[node] = res;
            }

            return res;
        }

        public CompStatus GetStatus(int node)
        {
            assert_code(node);
            var context = _context[node];
            if (context != null)
            {
                return context.status;
            }

            // A node that has never been given a context reads as IDLE.
            return CompStatus.IDLE;
        }

        public void Reset(int node)
        {
            assert_code(node);
            var context = _context[node];
            if (context == null)
            {
                return;
            }

            context.Reset();
        }

        public void Stop(int node)
        {
            assert_code(node);
            var context = _context[node];
            if (context == null)
            {
                return;
            }

            context.Stop();
        }

        private void assert_code(int idx)
        {
            if (idx < 0 || idx >= _context.Length)
            {
                throw new Exception($"node {idx} is out of range(0- {_context.Length})");
            }
        }

        public void Reset()
        {
            for (int i = 0; i < _context.Length; i++)
            {
                IBTContext context = _context[i];
                if (context != null)
                {
                    context.Reset();
                }
            }
        }
    }

    [PublicAPI]
    public sealed class DefaultContext : BTContext
    {
    }

    public abstract class BTContext : IBTContext
    {
        private CompStatus _status;

        /// <summary>
        /// Any status other than IDLE marks the context dirty. Setting IDLE does not clear the
        /// dirty flag.
        /// </summary>
        public CompStatus status
        {
            get => _status;
            set
            {
                _status = value;
                if (value != CompStatus.IDLE)
                {
                    _dirty = true;
                }
            }
        }

        protected virtual void Clean()
        {
        }

        private bool _dirty;

        /// <summary>
        /// Clean runs at most once for each period in which the context is dirty.
        /// </summary>
        private void clean_up()
        {
            if (!_dirty)
            {
                return;
            }

            _dirty = false;
            Clean();
        }

        /// <summary>
        /// Runs the cleanup and then writes IDLE to the field directly, bypassing the setter. Stop
        /// performs the same cleanup but leaves the status unchanged.
        /// </summary>
        void IBTContext.Reset()
        {
            clean_up();
            _status = CompStatus.IDLE;
        }

        void IBTContext.Stop()
        {
            clean_up();
        }
    }
}
