/*
 * A string-keyed event dispatcher that is also an ILuaEvent.
 */
using pure.utils.events;

namespace pure.ui
{
    public interface IUIComplete : IEventDispatcher<string>, ILuaEvent
    {
    }
}
