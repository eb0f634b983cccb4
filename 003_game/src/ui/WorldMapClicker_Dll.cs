/*
 * Turns clicks on a set of place markers into one string event that carries the clicked place's
 * name. Marker subscriptions are added on enable and removed on disable, so events fire only while
 * the component is active, which also holds in edit mode. Listeners are cleared on destroy, and a
 * manual invoke fires the event with this object's own name.
 */
using System;
using pure.ui;
using pure.utils.events;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;

namespace game.ui
{
  
    [ExecuteInEditMode]
    public abstract class WorldMapClicker_Dll : UIBehaviour,IUIClickable
    {
        
        [SerializeField]
        private MapUnitDll_Place[] _places;

        protected override void OnEnable()
        {
            if (_places != null)
            {
                for (int i = 0; i < _places.Length; i++)
                {
                    // Enabling twice without a disable in between subscribes on_click twice,
                    // depending on how the place's AddListener treats duplicates.
                    _places[i].AddListener(on_click);
                }
            }
        }

        private void on_click(MapUnitDll_Place place)
        {
            _events.Invoke(place.name);
        }

        private SimpleEvent<string> _events = new SimpleEvent<string>();
        public void RemoveAllListeners()
        {
            _events.RemoveAllListeners();
        }

        public void AddListener(Action<string> action)
        {
            _events.AddListener(action);
        }

        public void AddListener(LuaFunction call)
        {
            // The Lua function is wrapped as an Action<string> so that C# and Lua listeners share
            // one event.
            _events.AddListener(call.Cast<Action<string>>());
        }

        public void RemoveListener(LuaFunction call)
        {
            _events.RemoveListener(call.Cast<Action<string>>());
        }

        public void RemoveListener(Action<string> action)
        {
            _events.RemoveListener(action);
        }

        protected override void OnDestroy()
        {
            RemoveAllListeners();
            base.OnDestroy();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (_places != null)
            {
                for (int i = 0; i < _places.Length; i++)
                {
                    _places[i].RemoveListener(on_click);
                }
            }
        }

        void IUIClickable.ManualInvoke()
        {
            _events.Invoke(name);
        }
    }
}
