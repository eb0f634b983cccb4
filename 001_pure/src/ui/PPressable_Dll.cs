/*
 * A selectable UI element that reports press and release to listeners as the object's name plus
 * true or false. Listeners can be C# actions or Lua functions. Left-button pointer down and up
 * fire the event and switch the visual state to Pressed or Normal. ManualInvoke fires the same
 * event with no checks and no visual change. All listeners are dropped on destroy.
 */
using pure.utils.events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;

namespace pure.ui
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class
        PPressable_Dll : Selectable, IUIPressable, ILuaEvent, IEventDispatcher<string, bool>, IEventInvoker {

        public void RemoveAllListeners() {
            this._events.RemoveAllListeners();
        }

        public void AddListener(System.Action<string, bool> action) {
            this._events.AddListener(action);
        }

        public void RemoveListener(System.Action<string, bool> action) {
            this._events.RemoveListener(action);
        }

        public void AddListener(LuaFunction call) {
            this._events.AddListener(call.Cast<System.Action<string, bool>>());
        }

        public void RemoveListener(LuaFunction call) {
            this._events.RemoveListener(call.Cast<System.Action<string, bool>>());
        }

        SimpleEvent<string, bool> _events = new SimpleEvent<string, bool>();


        /// <summary>
        /// A concrete subclass with no members of its own, since the base class is abstract.
        /// </summary>
        public class Runtime : PPressable_Dll {
        }

        public override void OnPointerDown(PointerEventData eventData) {
            // Other buttons, an inactive object and a non-interactable control are ignored.
            // Listeners hear of the press before the visual state changes.
            if (!this.IsActive() || !this.IsInteractable() || eventData.button != PointerEventData.InputButton.Left) {
                return;
            }

            this._events.Invoke(this.name, true);
            this.DoStateTransition(SelectionState.Pressed, true);
        }

        public override void OnPointerUp(PointerEventData eventData) {
            if (!this.IsActive() || !this.IsInteractable() || eventData.button != PointerEventData.InputButton.Left) {
                return;
            }

            this._events.Invoke(this.name, false);
            // Returns straight to Normal, not to a highlighted state.
            this.DoStateTransition(SelectionState.Normal, true);
        }

        /// <summary>
        /// Skips the active, interactable and button checks that the pointer handlers make.
        /// </summary>
        void IUIPressable.ManualInvoke(bool on) {
            this._events.Invoke(this.name, on);
        }

        protected override void OnDestroy() {
            this.RemoveAllListeners();
            base.OnDestroy();
        }
    }
}
