/*
 * Click event contracts. One dispatches string events and can be triggered manually. The other is
 * a covariant generic form that also carries a typed payload.
 */
using pure.utils.events;

namespace pure.ui
{
    public interface IUIClickable : IEventDispatcher<string>, ILuaEvent
    {
        /// <summary>
        /// manual invoke a event
        /// </summary>
        void ManualInvoke();
    }

    public interface IUIClickable<out T> : IEventDispatcher<string, T>, ILuaEvent
    {
    }
}
