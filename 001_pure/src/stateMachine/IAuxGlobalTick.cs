/*
 * An auxiliary that is also a ticker, adding no members.
 */
using pure.ticker;

namespace pure.stateMachine
{
    public interface IAuxGlobalTick : IAuxiliary, ITicker
    {
    }
}
