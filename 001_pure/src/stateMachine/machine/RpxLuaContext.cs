/*
 * Context for an action run through Lua. It carries the entity taken from the action input, the
 * CpxAction definition as cpx, and the Lua action, which Clean disposes and drops.
 */
using pure.behavior;
using pure.database.tree;

namespace pure.stateMachine.machine
{
    public sealed class RpxLuaContext : RpxContext
    {
        internal ILuaAction action;

        public IEntity entity { get; internal set; }

        public object cpx;

        public long entityId
        {
            get
            {
                // Reports 0 when there is no entity, unlike RpxCore.entityId, which reports -1.
                if (entity == null) return 0;
                return entity.id;
            }
        }

        public void SetStatus(int val)
        {
            status = (pure.database.tree.CompStatus)val;
        }

        internal RpxLuaContext Set(CpxAction source, CpxInput input)
        {
            entity = input.entity;
            this.cpx = source;
            return this;
        }

        protected override void Clean()
        {
            if (action != null)
            {
                action.Dispose();
            }
            action = null;
            entity = null;
        }
    }
}
