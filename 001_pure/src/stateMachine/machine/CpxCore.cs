/*
 * Holds the loaded form of a state machine controller: named parameters and machines, each machine
 * with an any state, a list of states and enter and default picks, and each state with transitions
 * guarded by conditions. Everything is built by ReadByte calls that consume the byte reader in a
 * fixed field order and open a child reader for each nested record, so the stored bytes must
 * follow that order. Transitions first store a destination index, which the machine resolves to a
 * state once all its states are read. States hand out pooled runtime states through GetRuntime and
 * take them back through BackPool.
 */
using System;
using System.Collections.Generic;
using pure.behavior;
using pure.database.tree;
using pure.refactor.serialize;
using pure.utils.debug;

namespace pure.stateMachine.machine
{
    public abstract class CpxCore
    {
        public string srcFile;
        public long uuid;
    }

    /// <summary>
    /// One controller parameter, keyed by the hash of its name, with the default value read from
    /// the bytes.
    /// </summary>
    public sealed class CpxParameter
    {
        public int nameHash;
        public float defaultValue;
    }

    public sealed class CpxController
    {
        public string id;
        public CpxMachine[] machines;
        public CpxParameter[] parameters;

        /// <summary>
        /// Reads the id, then a count and that many name and default pairs from the same reader,
        /// then a count of machines, each from its own child reader; the id is passed down as the
        /// file name used in load error messages.
        /// </summary>
        public void ReadByte(IByteReader bytes, IList<string> stringPool)
        {
            id = ByteArrayTools.ReadString(bytes, stringPool);
            parameters = new CpxParameter[bytes.ReadInt()];
            for (var i = 0; i < parameters.Length; i++)
            {
                // Names are hashed here, the same way callers build their keys.
                parameters[i] = new CpxParameter { nameHash = ByteArrayTools.ReadString(bytes, stringPool).GetHashCode(), defaultValue = bytes.ReadFloat() };
            }
            machines = new CpxMachine[bytes.ReadInt()];
            for (var i = 0; i < machines.Length; i++)
            {
                machines[i] = new CpxMachine();
                machines[i].ReadByte(bytes.ReadChild(), stringPool, id);
            }
        }

        /// <summary>
        /// Linear scan in stored order: with two parameters of one hash the earlier wins, and no
        /// match returns false with a null parameter.
        /// </summary>
        public bool TryGet(int nameHash, out CpxParameter parameter)
        {
            foreach (var p in parameters)
            {
                if (p.nameHash == nameHash)
                {
                    parameter = p;
                    return true;
                }
            }
            parameter = null;
            return false;
        }
    }

    /// <summary>
    /// One level of states. The any state is read apart and is not in _states, so GetStateByName
    /// never returns it and no transition can target it.
    /// </summary>
    public sealed class CpxMachine
    {
        public long uuid;
        public CpxState anyState;
        public CpxState enterState;
        public CpxState defaultState;
        private CpxState[] _states;

        /// <summary>
        /// Field order: uuid, the any state record, a state count, each state record led by a type
        /// tag, then the enter and default indexes.
        /// </summary>
        internal void ReadByte(IByteReader bytes, IList<string> stringPool, string file)
        {
            uuid = bytes.ReadLong();
            anyState = new CpxState();
            anyState.ReadByte(bytes.ReadChild(), stringPool, file);
            _states = new CpxState[bytes.ReadInt()];
            for (var i = 0; i < _states.Length; i++)
            {
                var child = bytes.ReadChild();
                // Tag 1 builds a nested machine state and any other value an action state; the tag
                // is read off the child before the state reads its own fields from it.
                _states[i] = child.ReadInt() == 1 ? new CpxState_Machine() : new CpxState_Action();
                _states[i].ReadByte(child, stringPool, file);
            }
            // Enter and default are stored as indexes into _states.
            enterState = at(bytes.ReadInt());
            defaultState = at(bytes.ReadInt());
            // Destinies are stored as state indexes and resolved once every state exists.
            anyState.Link(_states);
            // Nested machines link their own states inside their own ReadByte, so this only links
            // this level.
            foreach (var s in _states) s.Link(_states);
        }

        private CpxState at(int index)
        {
            // For example -1 gives null, while an index at or past the state count throws.
            return index < 0 ? null : _states[index];
        }

        /// <summary>
        /// Compares names with ordinal string equality and searches only this level's states, not
        /// the any state or nested machines; null when nothing matches.
        /// </summary>
        public CpxState GetStateByName(string stateName)
        {
            foreach (var s in _states)
            {
                if (s.stateName == stateName) return s;
            }
            return null;
        }
    }

    // A plain state holds only transitions and runs as the machine's any state.
    public class CpxState
    {
        public const long TEMP_DATA = -1L;
        public string stateName;
        public int priority;
        /// <summary>
        /// Equal to priority, except in action states that derive it from their actions.
        /// </summary>
        public int forcastPriority;
        public CpxTransition[] transitions;

        /// <summary>
        /// Reads the name, one int into both priority fields, then a count and that many
        /// transitions, each from its own child reader.
        /// </summary>
        internal virtual void ReadByte(IByteReader bytes, IList<string> stringPool, string file)
        {
            stateName = ByteArrayTools.ReadString(bytes, stringPool);
            forcastPriority = priority = bytes.ReadInt();
            transitions = new CpxTransition[bytes.ReadInt()];
            for (var i = 0; i < transitions.Length; i++)
            {
                transitions[i] = new CpxTransition();
                transitions[i].ReadByte(this, bytes.ReadChild(), stringPool, file);
            }
        }

        internal void Link(CpxState[] states)
        {
            // Every destinyIndex must lie within states, or this throws IndexOutOfRangeException.
            foreach (var t in transitions) t.destiny = states[t.destinyIndex];
        }

        public virtual RpxState GetRuntime()
        {
            // Each call takes an RpxState_Any from its pool and passes this definition to it
            // through SetSource.
            return RpxPool<RpxState_Any>.Get().SetSource(this);
        }

        public virtual void BackPool(RpxState state)
        {
            // The any state goes back to its pool in its own Exit.
        }

        /// <summary>
        /// Depth-first search along transitions from this state, which counts as reaching itself;
        /// visited states are skipped so cycles end. Example: A to B to A with target C pops A, B,
        /// then A again, which is skipped, and returns false.
        /// </summary>
        public bool CanReach(CpxState target)
        {
            // A null target is never reached.
            if (target == null) return false;
            var visited = new HashSet<CpxState>();
            var open = new Stack<CpxState>();
            open.Push(this);
            while (open.Count > 0)
            {
                var s = open.Pop();
                if (s == target) return true;
                if (!visited.Add(s)) continue;
                foreach (var t in s.transitions) open.Push(t.destiny);
            }
            return false;
        }
    }

    /// <summary>
    /// A state that runs a list of actions; it also keeps a locked stack of BtWorkData, sized by
    /// the tree size gathered while reading, so runtimes can reuse them.
    /// </summary>
    public sealed class CpxState_Action : CpxState
    {
        public CpxAction[] actions;
        public int loops;
        public bool useStatePriority;
        /// <summary>
        /// Passed by ref into each action's ReadByte, so the readers can add to it; its final value
        /// sizes every new BtWorkData.
        /// </summary>
        private int _treeSize;
        private readonly Stack<BtWorkData> _stack = new Stack<BtWorkData>();

        internal override void ReadByte(IByteReader bytes, IList<string> stringPool, string file)
        {
            base.ReadByte(bytes, stringPool, file);
            // After the base fields come loops, the state-priority flag, then a count of action
            // records, each led by its type code.
            loops = bytes.ReadInt();
            useStatePriority = bytes.ReadBool();
            var list = new List<CpxAction>();
            for (int i = 0, n = bytes.ReadInt(); i < n; i++)
            {
                var child = bytes.ReadChild();
                var code = child.ReadInt();
                var action = CpxMachineFactory.GetAction(code);
                if (action == null)
                {
                    GlobalLogger.Error($"{file}. [{stateName}] action lost {CpxMachineFactory.GetName(code)}");
                    // Skipping leaves actions shorter than the stored count; the rest of the state
                    // still loads.
                    continue;
                }
                action.ReadByte(this, code, child, stringPool, file, ref _treeSize, 0);
                list.Add(action);
            }
            actions = list.ToArray();
            // The highest priority any action can report, unless the state's own one is used.
            if (!useStatePriority)
            {
                // Starts at int.MinValue so the first action's value always wins. Example: actions
                // of priority 2 and 5, the second with a child of priority 9, give 9; with no
                // actions the state's own priority is kept.
                forcastPriority = int.MinValue;
                foreach (var a in actions) forcastPriority = Math.Max(forcastPriority, max_priority(a));
                if (actions.Length == 0) forcastPriority = priority;
            }
        }

        /// <summary>
        /// Highest priority in the action and all its descendants, found by recursion over
        /// GetChildAt.
        /// </summary>
        private static int max_priority(CpxAction action)
        {
            var r = action.priority;
            for (var i = 0; i < action.numChildren; i++) r = Math.Max(r, max_priority(action.GetChildAt(i)));
            return r;
        }

        /// <summary>
        /// Pops a returned work data, or builds a new one when the stack is empty; the lock lets
        /// several threads share this definition's stack.
        /// </summary>
        public BtWorkData GetWorkData()
        {
            lock (_stack)
            {
                return _stack.Count == 0 ? new BtWorkData(_treeSize) : _stack.Pop();
            }
        }

        public void BackWorkData(BtWorkData data)
        {
            if (data == null) return;
            lock (_stack)
            {
                // Reset before pooling, so the next GetWorkData caller gets a cleared one; a null
                // argument is ignored.
                data.Reset();
                _stack.Push(data);
            }
        }

        public override RpxState GetRuntime()
        {
            return RpxPool<RpxState_Action>.Get().SetSource(this);
        }

        public override void BackPool(RpxState state)
        {
            // The cast throws InvalidCastException unless the runtime is an RpxState_Action, such
            // as one GetRuntime returned.
            RpxPool<RpxState_Action>.Release((RpxState_Action)state);
        }
    }

    /// <summary>
    /// A state that wraps a whole nested machine, read from its own child reader after the base
    /// fields.
    /// </summary>
    public sealed class CpxState_Machine : CpxState
    {
        public CpxMachine machine;

        internal override void ReadByte(IByteReader bytes, IList<string> stringPool, string file)
        {
            base.ReadByte(bytes, stringPool, file);
            machine = new CpxMachine();
            machine.ReadByte(bytes.ReadChild(), stringPool, file);
        }

        public override RpxState GetRuntime()
        {
            return RpxPool<RpxState_Machine>.Get().SetSource(this);
        }

        public override void BackPool(RpxState state)
        {
            RpxPool<RpxState_Machine>.Release((RpxState_Machine)state);
        }
    }

    public sealed class CpxTransition
    {
        /// <summary>
        /// Flags, so a stored value can combine them: 3 means Enter and Run, 7 all three.
        /// </summary>
        [Flags]
        public enum CheckMode
        {
            Enter = 1,
            Run = 2,
            End = 4,
        }

        public CheckMode checkMode;
        public CpxState source;
        public CpxState destiny;
        /// <summary>
        /// Index into the owning machine's states, resolved into destiny when the machine calls
        /// Link.
        /// </summary>
        internal int destinyIndex;
        public bool force;
        public bool canTransferToSelf;
        public bool onewayLock;
        private CpxCondition[] _conditions;

        /// <summary>
        /// Field order: check mode, destination index, three flags, then a count of condition
        /// records, each led by its type code.
        /// </summary>
        internal void ReadByte(CpxState src, IByteReader bytes, IList<string> stringPool, string file)
        {
            source = src;
            checkMode = (CheckMode)bytes.ReadInt();
            destinyIndex = bytes.ReadInt();
            force = bytes.ReadBool();
            canTransferToSelf = bytes.ReadBool();
            onewayLock = bytes.ReadBool();
            _conditions = new CpxCondition[bytes.ReadInt()];
            for (var i = 0; i < _conditions.Length; i++)
            {
                var child = bytes.ReadChild();
                var code = child.ReadInt();
                var cond = CpxMachineFactory.GetCondition(code);
                if (cond == null)
                {
                    // A lost condition leaves a null slot, so this transition never fires.
                    GlobalLogger.Error($"{file}. [{src.stateName}] condition lost {CpxMachineFactory.GetName(code)}");
                    continue;
                }
                // Set before ReadByte, so the condition already has its transition while it reads
                // its fields.
                cond.transiton = this;
                cond.ReadByte(code, child, stringPool, file);
                _conditions[i] = cond;
            }
        }

        /// <summary>
        /// Conditions are checked in order and the first failure ends the check; with no conditions
        /// the transition always passes.
        /// </summary>
        public bool IsValidate(in TransitionContext ctx)
        {
            foreach (var c in _conditions)
            {
                if (c == null || !c.IsValidate(ctx)) return false;
            }
            return true;
        }
    }
}
