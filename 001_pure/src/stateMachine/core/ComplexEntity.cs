/*
 * Gives an entity a root RpxController that drives its state machines, plus a list of attached
 * auxiliaries. Each Tick first updates the controller, then ticks the auxiliaries, and finally
 * disposes the entity if it was marked for disposal during that tick. Auxiliaries get SetEntity
 * and Enter when attached, and Exit when detached or when the entity is disposed. Once isDisposed
 * is set, most public methods return at once with a default, zero, false or empty result.
 */
using pure.stateMachine.machine;
using pure.ticker;
using pure.utils.debug;
using pure.utils.events;
using System;
using System.Collections.Generic;

namespace pure.stateMachine.core
{
    public abstract class ComplexEntity : Entity, IComplexEntity
    {

        /// <summary>
        /// Update list for the attached auxiliaries; each Execute ticks, in list order, only the
        /// entries that also implement IAuxInternalTick, so other auxiliaries are stored but never
        /// ticked.
        /// </summary>
        private class AuxiliaryQueue : UpdateList<IAuxiliary, double>
        {
            protected override void OnExecute(IList<IAuxiliary> queue, double now)
            {
                for (int i = 0, len = queue.Count; i < len; i++)
                {
                    // Stops the rest of the pass as soon as the list is disposed or being cleared,
                    // even if that happens inside an earlier entry's tick.
                    if (this.disposed || this.clearing) break;
                    if (queue[i] != null &&
                        queue[i] is IAuxInternalTick)
                    {
                        ((IAuxInternalTick)queue[i]).Tick(now);
                    }
                }
            }
        }

        protected ComplexEntity()
        {
            // The controller is created as a root: its entity is this object and it has no parent
            // machine or controller, so GetRoot on it returns itself. It has no machines until a
            // source is given through ChangeSource, so UpdateController does nothing before that.
            runtimeController = new RpxController();
            runtimeController.Set(this, null, null);
            time = GameTicker.GetTime();
        }

        public bool serverControl { get; set; }

        public TimeVo time { get; set; }

        public RpxController runtimeController { get; private set; }

        public override void Tick(double now)
        {
            // isDisposed is checked again after the controller update because code run by a state
            // during that update may dispose this entity, and the auxiliaries must not run on a
            // disposed entity.
            if (isDisposed) return;
            UpdateController(now);
            if (isDisposed) return;
            UpdateAuxiliary(now);
            // Deferred disposal: MarkWillDispose only sets a flag, and the real Dispose happens
            // here after both updates have finished for this tick.
            if (willDispose)
            {
                Dispose();
            }
        }

        protected void UpdateController(double now)
        {
            if (isDisposed) return;
            if (runtimeController == null) return;
            runtimeController.UpdateNow(now);
        }

        private AuxiliaryQueue _auxiliaries = new AuxiliaryQueue();

        public T Attach<T>(T aux) where T : IAuxiliary
        {
            if (isDisposed) return default(T);
            // SetEntity and Enter run only when the list accepts the item; when Add returns false,
            // the aux is returned untouched and is not entered.
            if (_auxiliaries.Add(aux))
            {
                aux.SetEntity(this);
                aux.Enter();
            }
            return aux;
        }

        public virtual T Detach<T>(T aux) where T : IAuxiliary
        {
            if (isDisposed) return default(T);
            if (_auxiliaries.Remove(aux))
            {
                aux.Exit();
            }
            return aux;
        }

        public void DetachAll<T>() where T : IAuxiliary
        {
            if (isDisposed) return;
            var loop = _auxiliaries.size;
            // Walks from the last index to the first, so removing an entry does not shift the
            // indices still to be visited; each matching aux gets Exit before it is removed.
            while (--loop >= 0)
            {
                if (_auxiliaries[loop] is T)
                {
                    _auxiliaries[loop].Exit();
                    _auxiliaries.Remove(loop);
                }
            }
        }
        public bool Detach(int at)
        {
            if (isDisposed) return false;
            var removed = _auxiliaries.Remove(at);
            if (removed != null)
            {
                removed.Exit();
                return true;
            }
            return false;
        }

        public IAuxiliary Detach(IAuxiliary aux)
        {
            return this.Detach<IAuxiliary>(aux);
        }

        public T GetAttach<T>()
        {
            if (isDisposed) return default(T);
            for (int i = 0; i < _auxiliaries.size; i++)
            {
                if (_auxiliaries[i] is T)
                {
                    return (T)_auxiliaries[i];
                }
            }
            return default(T);
        }

        public T[] GetAttachs<T>()
        {
            if (isDisposed) return new T[0];
            using (var recycle = default(pure.utils.memory.RecycleListVO<T>))
            {
                var list = recycle.list;
                this.GetAttachs(list);
                return list.ToArray();
            }
        }

        public int GetAttackCount<T>()
        {
            if (isDisposed) return 0;
            int rs = 0;
            for (int i = 0; i < _auxiliaries.size; i++)
            {
                if (_auxiliaries[i] is T) rs++;
            }
            return rs;
        }

        protected void UpdateAuxiliary(double now)
        {
            if (isDisposed) return;
            _auxiliaries.Execute(now);
        }

        public void GetAttachs<T>(IList<T> to)
        {
            if (isDisposed) return;
            for (int i = 0; i < _auxiliaries.size; i++)
            {
                IAuxiliary aux = _auxiliaries[i];
                if (aux is T)
                {
                    to.Add((T)aux);
                }
            }
        }

        /// <summary>
        /// Total number of auxiliaries
        /// </summary>
        public int countAttaches
        {
            get
            {
                if (_auxiliaries == null) return 0;
                return _auxiliaries.size;
            }
        }
        /// <summary>
        /// Auxiliary at the given index.
        /// </summary>
        public IAuxiliary GetAttachAt(int at)
        {
            // The null-conditional gives null after disposal, once the list reference has been
            // cleared.
            return _auxiliaries?[at];
        }

        public void AddListener(int ly, Action<string, string> act)
        {
            if (isDisposed) return;
            this.runtimeController.AddListener(ly, act);
        }

        public void RemoveListener(int ly, Action<string, string> act)
        {
            if (isDisposed) return;
            this.runtimeController.RemoveListener(ly, act);
        }

        /// <summary>
        /// Changes state by name on the machine at the given layer, and ignores a missing
        /// controller or an out-of-range layer. This goes through RpxMachine.ChangeState(string,
        /// object), which skips the priority and self-transition checks; a non-null arg becomes the
        /// state's temp data on the blackboard.
        /// </summary>
        public void ChangeState(string stateName, int layer, object arg)
        {
            if (isDisposed) return;
            var controller = runtimeController;
            if (controller == null) return;
            var m = controller.GetMachineAt(layer);
            if (m == null) return;
            m.ChangeState(stateName, arg);
        }

        private void dispose_self()
        {
            // The controller exits first, tearing down its machines and states, before the
            // auxiliaries exit in reverse attach order; both references are then nulled.
            if (runtimeController != null)
            {
                runtimeController.Exit();
                runtimeController = null;
            }
            if (_auxiliaries != null)
            {
                for (int i = _auxiliaries.size - 1; i >= 0; --i)
                {
                    IAuxiliary aux = _auxiliaries[i];
                    if (aux != null)
                        aux.Exit();
                }
                _auxiliaries.Dispose();
                _auxiliaries = null;
            }
        }

        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                this.dispose_self();
            }

            base.DoDispose(disposing);
        }
    }
}
