/*
 * Drag source dispatching string and DragData events, with a way to stop dragging.
 */
using pure.utils.events;

namespace pure.ui
{
    public interface IUIDragable : IEventDispatcher<string, DragData>, ILuaEvent
    {
        void StopDrag();
    }
}
