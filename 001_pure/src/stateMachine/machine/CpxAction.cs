/*
 * Builds action nodes from binary data into a tree and runs them for each character instance.
 * Loading goes through ReadByte, which reads this node's id and fields through the factory, then
 * reads its children recursively, then calls OnRead. Progress for each instance is kept in
 * input.workData and keyed by the node's hierarchyId, so one loaded tree can serve many
 * characters. At run time, Update starts an idle node before updating it, while Stop and Reset
 * walk the whole subtree.
 */
using System;
using System.Collections.Generic;
using pure.database;
using pure.database.tree;
using pure.refactor.serialize;
using pure.utils.debug;
using pure.utils.memory;

namespace pure.stateMachine.machine
{
    public abstract class CpxAction : CpxCore
    {
        /// <summary>
        /// Merged into output.priority by Update, but only while this action reports Running.
        /// </summary>
        public int priority = 0;

        protected abstract void OnStart(CpxInput input, CpxOutput output);

        protected abstract behavior.BehaviorStatus OnUpdate(CpxInput input, CpxOutput output);

        //层级ID，同类action生成的顺序编号
        public int hierarchyId { get; private set; }

        //缩进层级
        public int indent { get; private set; }
        //子节点
        protected CpxAction[] children { get; private set; } = ZeroBuffer<CpxAction>.Buffer;

        public int numChildren
        {
            get { return children == null ? 0 : children.Length; }
        }

        public CpxAction GetChildAt(int index)
        {
            if (index < 0 || index >= numChildren)
                return null;
            return children[index];
        }

        public behavior.BehaviorStatus Update(CpxInput input, CpxOutput output)
        {
            // An action whose instance status is IDLE gets OnStart once, before its first OnUpdate
            // in the same call.
            if (GetStatus(input) == CompStatus.IDLE)
                OnStart(input, output);

            var status = OnUpdate(input, output);
            if (status == behavior.BehaviorStatus.Running)
            {
                // Keeps the highest priority among running actions: if output is 2 and this is 5,
                // the result is 5, and a lower value never lowers it.
                output.priority = Math.Max(output.priority, priority);
            }

            return status;
        }

        public void Reset(CpxInput input, CpxOutput output)
        {
            // Clears this node's instance slot first, then each descendant's, depth first.
            input.workData.Reset(hierarchyId);
            for (var i = 0; i < numChildren; i++)
            {
                var child = GetChildAt(i);
                child.Reset(input, output);
            }
        }

        public void Stop(CpxInput input, CpxOutput output)
        {
            // Runs the subclass hook, then stops the instance slot, then stops the children depth
            // first.
            OnStop(input, output);
            input.workData.Stop(hierarchyId);
            for (var i = 0; i < numChildren; i++)
            {
                var child = GetChildAt(i);
                child.Stop(input, output);
            }
        }

        protected virtual void OnStop(CpxInput input, CpxOutput output)
        {
        }

        public CompStatus GetStatus(CpxInput input)
        {
            return input.workData.GetStatus(hierarchyId);
        }

        public TC GetContext<TC>(CpxInput input) where TC : RpxContext, behavior.IBTContext, new()
        {
            return input.workData.GetContext<TC>(hierarchyId);
        }


        protected static behavior.BehaviorStatus Translate(CompStatus status)
        {
            switch (status)
            {
                // IDLE has no mapping and throws, so call this only once the action has started;
                // WAIT and RUNING both count as Running.
                case CompStatus.IDLE:
                    throw new Exception("No behavior status for CompStatus::Idel");
                case CompStatus.WAIT:
                case CompStatus.RUNING:
                    return behavior.BehaviorStatus.Running;
                case CompStatus.COMPLETE:
                    return behavior.BehaviorStatus.Success;
                case CompStatus.FAILURE:
                    return behavior.BehaviorStatus.Failure;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }

        protected virtual void OnRead()
        {
        }

        private void read_children(CpxState state, IByteReader bytes, IList<string> stringPool, string file,
            ref int treesize, int depth)
        {
            // Reset first, so a missing or empty child list leaves numChildren at 0.
            children = ZeroBuffer<CpxAction>.Buffer;
            if (bytes.byteAvailable <= 0)
                return;

            var size = bytes.ReadInt();
            if (size <= 0)
                return;

            children = new CpxAction[size];
            var hasLost = false;
            depth += 1;
            for (var i = 0; i < size; ++i)
            {
                // Each child is its own sub-reader whose first int is the factory code.
                var child = bytes.ReadChild();
                var childCode = child.ReadInt();
                var childActoin = CpxMachineFactory.GetAction(childCode);
                if (childActoin == null)
                {
                    // An unknown code leaves a null slot and does not advance treesize.
                    GlobalLogger.Error(
                        $"{srcFile}. [{state.stateName}] action [{treesize}] lost {CpxMachineFactory.GetName(childCode)}");
                    hasLost = true;
                    continue;
                }

                childActoin.ReadByte(state, childCode, child, stringPool, file, ref treesize, depth);
                children[i] = childActoin;
            }

            // Drops null slots, so with three codes and the middle one unknown, the result has two
            // elements and later indexes shift down.
            if (hasLost)
            {
                using (var tmp = new RecycleListVO<CpxAction>())
                {
                    var list = tmp.list;
                    foreach (var c in children)
                    {
                        if (c != null)
                            list.Add(c);
                    }

                    children = list.ToArray();
                }
            }
        }

        internal void ReadByte(CpxState state, int code, IByteReader bytes, IList<string> stringPool, string file, ref int tree_size, int depth)
        {
            this.srcFile = file;
            this.indent = depth;
            this.uuid = bytes.ReadLong();
            // Numbering is pre-order: a root with children A and B, where A has one child, gives
            // root 0, A 1, A's child 2, B 3.
            this.hierarchyId = tree_size++;
            // Field reads must come before the children, to follow the byte layout.
            CpxMachineFactory.Read(this, code, bytes, stringPool);
            read_children(state, bytes, stringPool, file, ref tree_size, depth);
            // Runs after the whole subtree is loaded, so subclasses can see their children.
            OnRead();
        }
    }
}
