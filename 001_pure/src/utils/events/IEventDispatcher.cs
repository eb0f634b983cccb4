/*
 * Listener contracts for events with zero to three arguments. They share IEventInvoker's
 * RemoveAllListeners. The type parameters are covariant, which is legal because each T appears
 * only inside an Action parameter. For example, an IEventDispatcher<string> can be used where an
 * IEventDispatcher<object> is expected.
 */
namespace pure.utils.events
{
    public interface IEventInvoker
    {
        void RemoveAllListeners();
    }

    public interface IEventDispatcher : IEventInvoker
    {
        void AddListener(System.Action action);
        void RemoveListener(System.Action action);
    }

    public interface IEventDispatcher<out T> : IEventInvoker
    {
        void AddListener(System.Action<T> action)      ;
        void RemoveListener(System.Action<T> action)   ;
    }

    public interface IEventDispatcher<out T1, out T2> : IEventInvoker
    {
        void AddListener(System.Action<T1, T2> action)      ;
        void RemoveListener(System.Action<T1, T2> action)   ;
    }

    public interface IEventDispatcher<out T1, out T2, out T3> : IEventInvoker
    {
        void AddListener(System.Action<T1, T2, T3> action);
        void RemoveListener(System.Action<T1, T2, T3> action);
    }
}
