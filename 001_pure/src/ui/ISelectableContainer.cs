/*
 * UI container with a settable selected index and a length, dispatching string events to Lua
 * listeners.
 */
using pure.utils.events;
using UnityEngine;

namespace pure.ui {
    public interface ISelectableContainer : IUIElement, IUIChangable, IEventDispatcher<string>, ILuaEvent {
        int selectedIndex { get; set; }

        int length { get; }
    }
}
