/*
 * Exposes a named event that Lua functions or C# actions can subscribe to, and raises it with this
 * GameObject's name as the argument. Execute fires the subscribers and then the serialized
 * UnityEvent, while ManualInvoke fires only the subscribers. Listeners are cleared when the
 * component is destroyed.
 */
using System;
using pure.ui;
using pure.utils.events;
using UnityEngine;
using UnityEngine.Events;
using XLua;

namespace dl.UI
{
    [LuaCallCSharp]
    public class EventGroup : MonoBehaviour, ILuaEvent
    {
        public UnityEvent _unityEvents;
        private readonly SimpleEvent<string> _events = new SimpleEvent<string>();

        public void Execute()
        {
            _events.Invoke(name);
            _unityEvents.Invoke();
        }

        public void RemoveAllListeners()
        {
            _events.RemoveAllListeners();
        }

        public void AddListener(LuaFunction call)
        {
            // A Lua callback is cast to Action<string> before it is stored, and removal goes
            // through the same cast.
            _events.AddListener(call.Cast<Action<string>>());
        }

        public void RemoveListener(LuaFunction call)
        {
            _events.RemoveListener(call.Cast<Action<string>>());
        }

        public void AddListener(Action<string> action)
        {
            _events.AddListener(action);
        }

        public void RemoveListener(Action<string> action)
        {
            _events.RemoveListener(action);
        }

        public void ManualInvoke()
        {
            _events.Invoke(name);
        }

        private void OnDestroy()
        {
            RemoveAllListeners();
        }
    }
}
