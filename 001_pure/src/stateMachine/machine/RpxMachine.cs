/*
 * Runtime state machine built from a CpxMachine and taken from a pool. Enter starts the any state
 * and then the enter state; UpdateNow updates only the current state, whose transitions call back
 * into ChangeState. A transition may be refused when it targets the running state or when the
 * current state's priority is higher. In that case the target is remembered and used the next time
 * the machine switches with no target. Each completed switch raises the listeners with the
 * previous and next state names.
 */
using pure.behavior;
using pure.database.tree;
using pure.ticker;
using pure.utils.events;
using System;
using System.Text;

namespace pure.stateMachine.machine
{
    public sealed class RpxMachine : RpxCore
    {
        internal int layer;

        private static readonly StringBuilder error = new StringBuilder();

        private SimpleEvent<string, string> _events = new SimpleEvent<string, string>();

        private CpxState _blockState;

        internal static RpxMachine Get(CpxMachine source)
        {
            var rs = RpxPool<RpxMachine>.Get();
            rs.SetSource(source);
            return rs;
        }

        public CpxMachine sourceMachine { get; private set; }

        internal RpxState currentState { get; private set; }

        internal RpxState_Any anyState { get; private set; }

        private void SetSource(CpxMachine cpx)
        {
            sourceMachine = cpx;
            anyState = cpx.anyState.GetRuntime() as RpxState_Any;
            currentState = null;
        }

        /// <summary>
        /// Counts change_state calls since the counter was last cleared in Enter or UpdateNow.
        /// </summary>
        private int _recruisiveCount;

        private void clear_recruisive()
        {
            this._recruisiveCount = 0;
        }

        private int update_recruisive(RpxState state)
        {
            this._recruisiveCount++;
            return this._recruisiveCount;
        }

        private String get_recruite_info(RpxState state, bool clearInfo)
        {
            error.Length = 0;
            error.AppendFormat("[{0}] Machine:recrusive {1}:\r\ncurrentStatue={2}\r\nnextState={3}", entity, entity.name, currentState, state);
            if (clearInfo) clear_recruisive();
            return error.ToString();
        }

        public override void Enter()
        {
            clear_recruisive();
            //enter any state
            anyState.Set(entity, this, this.controller);
            anyState.Enter();
            //enter state
            this.ChangeState(sourceMachine.enterState, null);
        }

        private static bool self_block(CpxState to, CpxTransition trans, RpxState state)
        {
            if (trans == null) return false;
            // Blocks a switch to the running state only when a transition asks for it and that
            // transition does not allow self transfer; a switch without a transition can re-enter
            // the same state.
            if (trans.canTransferToSelf) return false;
            if (state == null) return false;
            return state.source == to;
        }

        internal bool ChangeState(CpxState state, CpxTransition trans = null)
        {

            if (self_block(state, trans, currentState)) return false;

            // A null target picks the next state in this order: the remembered blocked state, then
            // the first valid any-state transition from Think, then the machine's default state.
            if (state == null)
            {
                state = _blockState;
                _blockState = null;
                double now = this.entity.time.time;
                state = state ?? this.anyState.Think(now);
                state = state ?? this.sourceMachine.defaultState;
                this.change_state(state.GetRuntime(), null);
                return true;
            }

            // Example: with the current state at priority 5, a target whose forcastPriority is 3
            // is refused and remembered, while a target at 5 or more passes because the test is
            // strictly greater. A forced transition always passes.
            var forbidden = this.currentState != null && this.currentState != null &&
                            this.currentState.source != state &&
                            this.currentState.priority > state.forcastPriority;

            if (trans != null && trans.force) forbidden = false;
            if (forbidden)
            {
                _blockState = state;
                return false;
            }

            _blockState = null;
            this.change_state(state.GetRuntime(), null);
            return true;
        }

        public void ChangeState(string stateName, object data)
        {
            CpxState state = this.sourceMachine.GetStateByName(stateName);
            if (state == null) return;
            // Switching by name skips the self and priority checks, and an unknown name is
            // ignored.
            this.change_state(state.GetRuntime(), data);
        }

        private void change_state(RpxState state, object temp)
        {
            // Guards against endless switching from within Enter: the 11th switch since the last
            // clear throws, and building the message also clears the counter.
            if (this.update_recruisive(state) > 10)
            {
                throw new Exception(this.get_recruite_info(state, true));
            }

            var prev = this.currentState;
            var preCpx = prev?.source;
            var fname = prev?.stateName ?? string.Empty;
            this.exit_current();
            this.currentState = state;
            if (this.currentState != null)
            {
                // Temp data is written to the root blackboard before Set and Enter, so the new
                // state can read it while entering.
                if (temp != null)
                {
                    this.controller.blackboard.Set(CpxState.TEMP_DATA, temp);
                }
                this.currentState.Set(this.entity, this, this.controller);
                this.currentState.Enter();
            }

            // The previous runtime state goes back to its CpxState only after the new state has
            // entered.
            if (preCpx != null)
                preCpx.BackPool(prev);

            var tname = state?.stateName ?? string.Empty;
            // The new state's Enter can switch again, so nested switches raise their event first:
            // going from A to B, whose Enter moves to C, fires (B, C) before (A, B).
            _events.Invoke(fname, tname);
        }

        private void exit_current()
        {
            if (currentState != null)
            {
                currentState.Exit();
            }
            currentState = null;
        }

        public override void UpdateNow(double now)
        {
            clear_recruisive();
            if (currentState != null)
                currentState.UpdateNow(now);
        }

        public RpxState GetRunningState()
        {
            if (this.currentState is RpxState_Machine ms)
            {
                return ms.childMachine.GetRunningState();
            }
            return this.currentState;
        }

        internal void AddListener(Action<string, string> act)
        {
            _events.AddListener(act);
        }

        internal void RemoveListener(Action<string, string> act)
        {
            this._events.RemoveListener(act);
        }

        public override void Exit()
        {
            this._events.RemoveAllListeners();
            _blockState = null;
            var prev = this.currentState;
            var preCpx = prev?.source;
            exit_current();
            if (preCpx != null)
                preCpx.BackPool(prev);
            if (anyState != null)
            {
                anyState.Exit();
                anyState = null;
            }

            sourceMachine = null;
            _recruisiveCount = 0;
            base.Exit();
            RpxPool<RpxMachine>.Release(this);
        }
    }
}
