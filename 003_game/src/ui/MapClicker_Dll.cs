/*
 * Converts pointer clicks on a map rectangle into world positions and broadcasts them, with the
 * component's name, to both C# and Lua listeners. OnEnable caches the RectTransform and the parent
 * canvas's world camera. A click is first turned into local rect coordinates, then passed through
 * the controller's map-to-world transform. It is dropped if either step fails or no controller is
 * set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using pure.utils.events;
using pure.ui;
using XLua;

namespace game.ui
{
    public abstract class MapClicker_Dll : UIBehaviour, IPointerClickHandler, IUIClickable<Vector3>,
        IEventDispatcher<string, Vector3>, ILuaEvent
    {
        private SimpleEvent<string, Vector3> _events = new SimpleEvent<string, Vector3>();
        public MapControl_Dll controller;

        RectTransform _rect;
        private Camera _worldCamera;

        protected override void OnEnable()
        {
            if (!_rect)
                _rect = GetComponent<RectTransform>();
            if (!_worldCamera)
            {
                var canvas = GetComponentInParent<Canvas>();
                // Overlay canvases have a null worldCamera, which
                // ScreenPointToLocalPointInRectangle treats as screen-space overlay.
                _worldCamera = canvas.worldCamera;
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData evt)
        {
            if (!controller) return;
            Vector2 p;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_rect, evt.position, _worldCamera, out p))
                return;
            Vector3 v;
            if (!controller.TryMap2World(p, out v)) return;
            // The GameObject's name is sent along so listeners can tell which map was clicked.
            _events.Invoke(name, v);
        }

        void IEventInvoker.RemoveAllListeners()
        {
            _events.RemoveAllListeners();
        }

        public void AddListener(System.Action<string, Vector3> action)
        {
            _events.AddListener(action);
        }

        public void RemoveListener(System.Action<string, Vector3> action)
        {
            _events.RemoveListener(action);
        }

        void ILuaEvent.AddListener(XLua.LuaFunction call)
        {
            _events.AddListener(call.Cast<System.Action<string, Vector3>>());
        }

        void ILuaEvent.RemoveListener(XLua.LuaFunction call)
        {
            _events.RemoveListener(call.Cast<System.Action<string, Vector3>>());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Listeners are dropped on destroy so the event keeps no references to their targets.
            _events.RemoveAllListeners();
        }
    }
}
