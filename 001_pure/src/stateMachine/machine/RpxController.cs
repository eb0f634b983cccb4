/*
 * Runtime controller for one entity. It builds one RpxMachine per machine of its CpxController
 * source, one per layer, and updates them in layer order. Parameters and blackboard are shared
 * through the root controller of the chain. A source change requested during an update waits until
 * the start of the next UpdateNow; then the old machines are exited and the parameters and
 * blackboard are reset before the new machines enter.
 */
using pure.database.kv;
using pure.ticker;
using pure.utils.debug;
using System;

namespace pure.stateMachine.machine
{
    public sealed class RpxController : RpxCore
    {
        private readonly RpxParameter _param = new RpxParameter();
        private readonly Blackboard _bb = new Blackboard();
        private RpxMachine[] _machines;
        private bool _updating;
        private CpxController _nextcpx;

        public CpxController source { get; private set; }

        public RpxParameter GetParam()
        {
            // Walks up to the root so nested controllers all read and write the same parameter
            // set; the blackboard below works the same way.
            return GetRoot()._param;
        }

        public Blackboard blackboard
        {
            get
            {
                RpxController parent = GetRoot();
                return parent._bb;
            }
        }

        public RpxController GetRoot()
        {
            var parent = this;
            while (parent.controller != null)
            {
                parent = parent.controller;
            }
            return parent;
        }

        public void ChangeSource(CpxController src)
        {
            // Null or the current source is ignored; if several requests arrive during one update,
            // only the latest pending source is kept.
            if (src == null || src == source) return;
            _nextcpx = src;
            // While machines are updating, the switch waits for the next UpdateNow, so no machine
            // is exited in the middle of its own update.
            if (!_updating) change_next();
        }

        private void change_next()
        {
            if (_nextcpx == null) return;
            clear_current_machines();
            _param.Set(_nextcpx);
            _bb.Clear();
            source = _nextcpx;
            _nextcpx = null;
            // Exceptions from Enter are logged and not rethrown, and StartWatch runs in every
            // case.
            try
            {
                Enter();
            }
            catch (Exception e)
            {
                GlobalLogger.Error(e.Message);
            }
            finally
            {
                _nextcpx = null;
                CpxMachineFactory.StartWatch(this);
            }
        }

        public void AddListener(int ly, Action<string, string> act)
        {
            var m = GetMachineAt(ly);
            m?.AddListener(act);
        }

        public void RemoveListener(int ly, Action<string, string> act)
        {
            var m = GetMachineAt(ly);
            m?.RemoveListener(act);
        }

        public override void Enter()
        {
            _machines = new RpxMachine[source.machines.Length];
            for (int i = 0; i < _machines.Length; i++)
            {
                // Machines come from the pool, and layer equals the array index, which is what
                // GetMachineAt and the listener methods use.
                _machines[i] = RpxMachine.Get(source.machines[i]);
                _machines[i].Set(entity, this.machine, this);
                _machines[i].layer = i;
                _machines[i].Enter();
            }
        }

        public override void UpdateNow(double now)
        {
            // With no machines built yet, this returns at once, before any pending source is
            // applied.
            if (_machines == null) return;
            change_next();
            try
            {
                _updating = true;
                for (int i = 0; i < _machines.Length; i++)
                {
                    _machines[i].UpdateNow(now);
                }
            }
            catch (Exception e)
            {
                GlobalLogger.Error(e);
                // Errors are logged and rethrown; the finally still clears the updating flag, so
                // later ChangeSource calls apply immediately again.
                throw;
            }
            finally
            {
                _updating = false;
            }
        }

        public RpxMachine GetMachineAt(int index)
        {
            if (_machines == null) return null;
            if (index < 0 || index >= _machines.Length) return null;
            return _machines[index];
        }

        public RpxState GetRunningStateAt(int machineIndex)
        {
            return GetMachineAt(machineIndex)?.GetRunningState();
        }

        private void clear_current_machines()
        {
            if (_machines == null) return;
            for (int i = 0; i < _machines.Length; i++)
            {
                _machines[i].Exit();
            }
            _machines = null;
        }

        public int machineCount => source.machines.Length;

        public override void Exit()
        {
            clear_current_machines();
            _param.Clear();
            _bb.Clear();
            _machines = null;
            source = null;
            _nextcpx = null;
            base.Exit();
        }
    }
}
