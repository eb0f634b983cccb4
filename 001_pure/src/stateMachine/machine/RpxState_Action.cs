/*
 * Runtime state that runs a CpxState_Action's actions in sequence, repeating the whole list a
 * configured number of times. Enter sets up input and work data, runs the actions once, then
 * checks Enter and End transitions. UpdateNow advances the actions, checking Run transitions while
 * they run and End transitions once they finish. Its priority drops very low once complete, so
 * other states can take over.
 */
using System;
using pure.behavior;
using pure.database.tree;

namespace pure.stateMachine.machine
{
    public sealed class RpxState_Action : RpxState
    {
        private readonly CpxInput _input = new CpxInput();
        private readonly CpxOutput _output = new CpxOutput();

        private int _currentIndex;
        private int _currLoop;
        private int _maxLoop;
        private CompStatus _status;

        public override void Enter()
        {
            var actionState = this.source as CpxState_Action;
            if (actionState == null)
            {
                throw new Exception(string.Format("{0} is not cpx_state action", this.source));
            }

            this._currLoop = 0;
            this._currentIndex = 0;
            // A loops value of 0 means no limit, so the action list repeats until a transition
            // leaves the state.
            this._maxLoop = actionState.loops == 0 ? int.MaxValue : actionState.loops;
            this._input.workData = actionState.GetWorkData();
            this._input.entity = entity;
            this._input.control = this.controller;
            this._input.machine = this.machine;
            this._input.state = this;
            var now = this.currentTime;
            this._status = CompStatus.RUNING;
            update_actions(now, ref _status);

            //立即进行transition 判断防止一些逻辑被跳过
            if (this.UpdateTransition(now, CpxTransition.CheckMode.Enter))
                return;

            if (this._status == CompStatus.COMPLETE)
            {
                //进行状态结束判定
                this.UpdateTransition(now, CpxTransition.CheckMode.End);
            }
        }

        public override void UpdateNow(double now)
        {
            update_actions(now, ref _status);

            if (this._status == CompStatus.WAIT || this._status == CompStatus.RUNING)
            {
                if (this.UpdateTransition(now, CpxTransition.CheckMode.Run))
                    return;
            }
            if (this._status == CompStatus.COMPLETE || this._status == CompStatus.FAILURE)
            {
                if (this.UpdateTransition(now, CpxTransition.CheckMode.End) == false)
                {
                    // No End transition fired, so the machine picks the next state itself: the
                    // blocked state, an any-state target or the default state.
                    this.machine.ChangeState(null);
                }
            }
        }

        private BehaviorStatus update_tree()
        {
            var acp = this.source as CpxState_Action;
            if (acp == null) return BehaviorStatus.Running;
            var len = acp.actions.Length;
            // An empty action list reports Running forever, so such a state never completes by
            // itself.
            if (len == 0) return BehaviorStatus.Running;

            CpxAction[] acts = acp.actions;
            // Resumes where the last call stopped. A Running action keeps _currentIndex for the
            // next tick; Success stops the action and moves on within the same call; Failure stops
            // it and ends the pass.
            while (this._currentIndex < len)
            {
                var action = acts[this._currentIndex];
                BehaviorStatus status = action.Update(this._input, this._output);
                switch (status)
                {
                    case BehaviorStatus.Running:
                        return status;
                    case BehaviorStatus.Success:
                        action.Stop(this._input, this._output);
                        this._currentIndex++;
                        break;
                    case BehaviorStatus.Failure:
                        action.Stop(this._input, this._output);
                        return status;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            return BehaviorStatus.Success;
        }

        private void reset_children()
        {
            var ac = this.source as CpxState_Action;
            if (ac == null) return;

            foreach (var child in ac.actions)
            {
                child.Reset(this._input, this._output);
            }
            this._currentIndex = 0;
        }

        private void update_actions(double now, ref CompStatus st)
        {
            try
            {
                st = CompStatus.RUNING;
                this._input.now = now;
                this._output.priority = 0;
                // At most 22 passes per call, and each finished pass raises the loop count, with
                // Failure counted the same as Success. Example with loops 3: the third finished
                // pass sets COMPLETE. If actions finish instantly and no limit is reached, the
                // passes run out and an error is logged.
                for (int pass = 0; pass <= 21; pass++)
                {
                    var treeStatus = update_tree();
                    // Exit clears the entity, so a pass during which this state was exited goes no
                    // further.
                    if (this.entity == null) return;
                    if (treeStatus == BehaviorStatus.Running)
                    {
                        st = CompStatus.RUNING;
                        return;
                    }
                    if (++this._currLoop >= this._maxLoop)
                    {
                        st = CompStatus.COMPLETE;
                        return;
                    }
                    this.reset_children();
                }
                st = CompStatus.RUNING;
                pure.utils.debug.GlobalLogger.Error(string.Format("{0}.move_next dead loops", this));
            }
            catch (Exception e)
            {
                // Exceptions are logged, and the status stays RUNING as set at the start.
                pure.utils.debug.GlobalLogger.Error(string.Format("updating {0}\r\n{1}", this.stateName, e));
            }
        }

        internal override int priority
        {
            get
            {
                // A completed state returns -10000000, so nearly any target passes the machine's
                // priority check. Otherwise the state uses the configured priority when
                // useStatePriority is set, or else the priority the actions wrote to the output
                // during this update, which starts at 0.
                if (_status == CompStatus.COMPLETE) return -10000000;
                if (this.source is CpxState_Action act)
                {
                    return act.useStatePriority ? act.priority : _output.priority;
                }
                return -10000;
            }
        }

        private void release()
        {
            var ac = this.source as CpxState_Action;
            if (ac == null) return;

            // The time is refreshed so the actions stop with the current time.
            this._input.now = this.currentTime;

            foreach (var child in ac.actions)
            {
                child.Stop(this._input, this._output);
            }
            ac.BackWorkData(this._input.workData);
            this._input.workData = null;
            this._input.machine = null;
            this._input.entity = null;
            this._input.state = null;
        }

        public override void Exit()
        {
            release();

            base.Exit();
        }

        public override string ToString()
        {
            if (this.source is CpxState_Action act)
                return act.stateName;
            return string.Empty;
        }
    }
}
