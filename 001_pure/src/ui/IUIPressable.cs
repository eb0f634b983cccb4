/*
 * Press contract dispatching string and bool events, with manual invocation by on state.
 */
using pure.utils.events;

namespace pure.ui
{
    public interface IUIPressable : IEventDispatcher<string, bool>, ILuaEvent
    {
        void ManualInvoke(bool on);
    }
}
