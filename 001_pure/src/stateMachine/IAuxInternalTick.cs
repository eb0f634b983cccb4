using pure.ticker;

namespace pure.stateMachine
{
    // An auxiliary that ComplexEntity ticks after its controller each frame.
    public interface IAuxInternalTick : IAuxiliary, ITicker
    {
    }
}
