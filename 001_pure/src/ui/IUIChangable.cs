/*
 * String-keyed event dispatcher interfaces, plain and typed, also ILuaEvent.
 */
using pure.utils.events;

namespace pure.ui
{
    public interface IUIChangable : IEventDispatcher<string>, ILuaEvent
    {
    }

    public interface IUIChangable<out T> : IEventDispatcher<string, T>, ILuaEvent
    {
    }
}
