/*
 * Turns pointer input on a UI Selectable into click, double-click and long-press events, reported
 * by object name to two listener lists. One list receives just the name; the other also receives
 * the event kind as a numeric string. The ClickType flags in type choose which gestures are
 * recognised. Pointer down, up and exit keep the press state that Update polls for long presses. A
 * completed click goes through Click, which either reports it at once or, when double-click is
 * enabled, holds it for doubleClickInterval in a coroutine. Listeners can be plain delegates or
 * Lua functions.
 */
using System;
using pure.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using pure.utils.events;
using XLua;

namespace dl.ui
{
    public class ExtraClickable :Selectable, IPointerClickHandler, IUIClickable, IUIClickable<string>, IUIElement
    {
        public ClickType type = ClickType.Click;
        public AudioSource sound;
        public float longPressTime = 1;
        public float doubleClickInterval = .3f;
        
        /// <summary>
        /// _events gets only the object name. _extraEvents gets the name plus the ClickEvent value
        /// as a string, so only its listeners can tell a double click or a long press apart.
        /// </summary>
        SimpleEvent<string> _events= new SimpleEvent<string>();
        
        SimpleEvent<string,string> _extraEvents= new SimpleEvent<string,string>();
        
        private void check_press()
        {
            // While the pointer stays down past longPressTime, this fires once per press.
            if (type.HasFlag(ClickType.Press) 
                && _Pressing && !_pressTrigger && Time.time > _curPointDownTime + longPressTime)
            {
                _extraEvents.Invoke(name,((int)ClickEvent.LongPress).ToString());
                // _pressTrigger stays set until the next pointer down, which also makes Click
                // ignore the click that ends a long press.
                _pressTrigger = true;
            }
        }

        void Update()
        {
            check_press();
        }

        public void OnPointerClick(PointerEventData evt)
        {
            // 长按之后无需触发单击
            if(!IsActive() || evt.button != PointerEventData.InputButton.Left) return;
            Click(evt);
        }
        
        /// <summary>
        /// _curPointDownTime and _pressTrigger are reset on each pointer down; _Pressing is cleared
        /// on pointer up, pointer exit, disable and destroy.
        /// </summary>
        private float _curPointDownTime;
        private bool _Pressing;
        private bool _pressTrigger;
        private float lastClickTime;
        private bool isWaitingForDoubleClick;
        
        /// <summary>
        /// Runs after the first click of a possible double click. If no second click has cleared
        /// isWaitingForDoubleClick within doubleClickInterval, the pending click is reported as a
        /// single click.
        /// </summary>
        System.Collections.IEnumerator WaitForDoubleClick(PointerEventData evt)
        {
            yield return new WaitForSeconds(doubleClickInterval);
            if (isWaitingForDoubleClick)
            {
                isWaitingForDoubleClick = false;
                play_sound(evt);
                _events?.Invoke(this.name);
                _extraEvents?.Invoke(this.name,((int)ClickEvent.Click).ToString());
            }
        }
        
        /// <summary>
        /// Example with doubleClickInterval 0.3 and the DoubleClick flag: a click at 0 sets the
        /// waiting flag and starts the wait. A second click at 0.2 reports DoubleClick and clears
        /// the flag, so the wait finds nothing to report at 0.3. A lone click is reported as Click
        /// only after the 0.3 wait.
        /// </summary>
        private void Click(PointerEventData evt)
        {
            if (!this.IsActive() || !IsInteractable() || _Pressing || _pressTrigger) return;
            if (isWaitingForDoubleClick && type.HasFlag(ClickType.DoubleClick))
            {
                isWaitingForDoubleClick = false;
                play_sound(evt);
                _events?.Invoke(name);
                _extraEvents?.Invoke(name,((int)ClickEvent.DoubleClick).ToString());
            }
            else if (type.HasFlag(ClickType.Click) && !type.HasFlag(ClickType.DoubleClick))
            {
                play_sound(evt);
                _events?.Invoke(name);
                _extraEvents?.Invoke(name,((int)ClickEvent.Click).ToString());
            }
            else if (type.HasFlag(ClickType.DoubleClick))
            {
                isWaitingForDoubleClick = true;
                StartCoroutine(WaitForDoubleClick(evt));
            }
        }

        public virtual void OnSubmit(BaseEventData evt)
        {
            if(!this.IsActive() || !IsInteractable()) return;
            if (!type.HasFlag(ClickType.Click)) return;
            Click((PointerEventData) evt);
            DoStateTransition(SelectionState.Pressed, false);
        }

        private void play_sound(PointerEventData eventData)
        {
            var b = eventData.button;
        }
        
        public override void OnPointerDown(PointerEventData eventData)
        {
            // With no flags set, presses are ignored entirely: the base pressed state is skipped
            // and long-press tracking never starts.
            if(type == 0)
            {
                return;
            }
            base.OnPointerDown(eventData);
            _curPointDownTime = Time.time;
            _Pressing = true;
            _pressTrigger = false;
        }
        
        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            _Pressing = false;
        }
        /// <summary>
        /// Leaving the object also cancels a long press that has not fired yet.
        /// </summary>
        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            _Pressing = false;
        }

        public void RemoveAllListeners()
        {
            _extraEvents.RemoveAllListeners();
            _events.RemoveAllListeners();
        }
        
        /// <summary>
        /// The Lua function is cast to both delegate shapes, and each non-null result is
        /// registered. One function can therefore end up on both lists and be called twice for a
        /// single click.
        /// </summary>
        public void AddListener(LuaFunction call)
        {
            if(call.Cast<Action<string, string>>() is {} a)
            {
                _extraEvents.AddListener(a);
            }

            if(call.Cast<Action<string>>() is {} b)
            {
                _events.AddListener(b);
            }
        }

        public void RemoveListener(LuaFunction call)
        {
            if(call.Cast<Action<string, string>>() is {} a)
            {
                _extraEvents.RemoveListener(a);
            }

            if(call.Cast<Action<string>>() is {} b)
            {
                _events.RemoveListener(b);
            }
        }
        
        public void AddListener(Action<string, string> action)
        {
            _extraEvents.AddListener(action);
        }

        public void RemoveListener(Action<string, string> action)
        {
            _extraEvents.RemoveListener(action);
        }

        public void AddListener(Action<string> action)
        {
            _events.AddListener(action);
        }

        public void RemoveListener(Action<string> action)
        {
            _events.RemoveListener(action);
        }
        
        /// <summary>
        /// A manual invoke fires only the name-only list; _extraEvents listeners are not called.
        /// </summary>
        void IUIClickable.ManualInvoke()
        {
            _events.Invoke(name);
        }
        
        protected virtual void OnDestroy()
        {
            _Pressing = false;
            _pressTrigger = false;
            RemoveAllListeners();
            base.OnDestroy();
        }

        protected override  void OnDisable()
        {
            _Pressing = false;
            _pressTrigger = false;
            base.OnDisable();
        }
        
        public sealed class Runtime : PClickable_Dll {}

        string IUIElement.name => name;
        Transform IUIElement.transform => transform;
        
        /// <summary>
        /// The int is cast straight to the ClickType flags, so combined flag values can be passed
        /// as one number.
        /// </summary>
        public void SetValue(int val)
        {
            type = (ClickType) val;
        }

        public int GetValue()
        {
            return (int)type;
        }
    }
}
