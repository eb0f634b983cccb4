/*
 * Common base for runtime controllers, machines and states. It holds the links to the entity, the
 * owning machine and the controller, which Set assigns together and Exit clears, plus ids used for
 * pool bookkeeping.
 */
using System.Diagnostics;
using XLua;

namespace pure.stateMachine.machine
{
    public abstract class RpxCore
    {
        public abstract void Enter();

        public abstract void UpdateNow(double now);

        /// <summary>
        /// instanceID comes from the pool's counter; useInstanceID grows by one on every pool Get,
        /// so it tells apart successive uses of one object.
        /// </summary>
        public long instanceID { get; set; }

        public long useInstanceID { get; set; }

        public IComplexEntity entity { get; private set; }

        public long entityId
        {
            get
            {
                if (entity == null) return -1;
                return entity.id;
            }
        }

        public RpxMachine machine { get; private set; }

        public RpxController controller { get; private set; }

        public long machineId
        {
            get
            {
                if (machine == null) return -1;
                return machine.sourceMachine.uuid;
            }
        }

        internal virtual RpxCore Set(IComplexEntity e, RpxMachine m, RpxController c)
        {
            this.entity = e;
            this.machine = m;
            this.controller = c;
            PrintDebugInfo("enter");
            return this;
        }

        /// <summary>
        /// Calls to this method are removed at compile time unless the DEBUF symbol is defined.
        /// </summary>
        [Conditional("DEBUF")]
        protected void PrintDebugInfo(string msg)
        {

        }

        public virtual void Exit()
        {
            machine = null;
            entity = null;
            controller = null;
            PrintDebugInfo("exit");
        }

        [BlackList]
        public bool fromPool { get; set; }
    }
}
