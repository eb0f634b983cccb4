using pure.utils.events;

namespace pure.ui
{
    public interface IUIChangable : IEventDispatcher<string>, ILuaEvent
    {
    }
}
