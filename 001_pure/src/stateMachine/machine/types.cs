/*
 * Parameter kinds for the complex machine. A Lua-exposed context struct bundles the transition,
 * controller, machine, state, entity and current time.
 */
using pure.stateMachine.core;
using XLua;

namespace pure.stateMachine.machine
{
    public enum CpxParameterType
    {
        Bool,
        Float,
        Int,
        Trigger
    }

    [LuaCallCSharp]
    public struct TransitionContext
    {
        public CpxTransition transtion;
        public RpxController control;
        public RpxMachine    machine;
        public RpxState      state;
        public IEntity       entity;
        public double        now;
    }
    
}
