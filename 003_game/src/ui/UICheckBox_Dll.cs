/*
 * Checkbox control that keeps its own selected flag and mirrors it onto a child PToggle_Dll. When
 * the trigger's value changes, _selected is updated and the toggle event is raised with this
 * object's name and the new state. Clicks raise a separate click event. Attaching a new trigger
 * pushes _selected onto it, so a state set before the Style draw carries over. The state is also
 * exposed as a bool value field and as a two-entry selection in which index 1 means on.
 */
using System;
using pure.ui;
using pure.utils.events;
using UnityEngine;
using XLua;

namespace game.ui
{
    public abstract class UICheckBox_Dll : UIButtonCore, IUIClickable, IUIChangable<bool>, IValueField<bool>, ISelectableContainer
    {
        private PToggle_Dll _trigger;
        private bool _selected;

        private SimpleEvent<string, bool> _onToggle = new SimpleEvent<string, bool>();
        private SimpleEvent<string> _click = new SimpleEvent<string>();

        /// <summary>
        /// This reads the trigger and is false when there is none, while selected reads the stored
        /// flag.
        /// </summary>
        public bool isOn => _trigger && _trigger.isOn;

        public bool selected
        {
            get => _selected;
            set
            {
                _selected = value;
                if (_trigger)
                {
                    _trigger.isOn = value;
                }
            }
        }

        protected override void DrawStyle()
        {
            Set(null);

            base.DrawStyle();

            Set(GetComponentInChildren<PToggle_Dll>());
        }

        private void Set(PToggle_Dll val)
        {
            if (_trigger)
            {
                _trigger.onValueChanged.RemoveListener(on_toggle);
                _trigger.onClick.RemoveListener(on_click);
            }

            _trigger = val;
            if (_trigger)
            {
                _trigger.onValueChanged.AddListener(on_toggle);
                _trigger.onClick.AddListener(on_click);
                // A newly found trigger takes the state stored here.
                _trigger.isOn = _selected;
            }
        }

        private void on_toggle(bool val)
        {
            _selected = val;
            _onToggle.Invoke(name, val);
        }

        private void on_click()
        {
            _click.Invoke(name);
        }

        public void AddListener(Action<string, bool> action)
        {
            _onToggle.AddListener(action);
        }

        public void RemoveListener(Action<string, bool> action)
        {
            _onToggle.RemoveListener(action);
        }

        /// <summary>
        /// Clears both the toggle event and the click event.
        /// </summary>
        public void RemoveAllListeners()
        {
            _onToggle.RemoveAllListeners();
            _click.RemoveAllListeners();
        }

        public void AddListener(Action<string> action)
        {
            _click.AddListener(action);
        }

        public void RemoveListener(Action<string> action)
        {
            _click.RemoveListener(action);
        }

        /// <summary>
        /// Lua listeners are added to the toggle event only.
        /// </summary>
        public void AddListener(LuaFunction call)
        {
            _onToggle.AddListener(call.Cast<Action<string, bool>>());
        }

        public void RemoveListener(LuaFunction call)
        {
            _onToggle.RemoveListener(call.Cast<Action<string, bool>>());
        }

        void IUIClickable.ManualInvoke()
        {
            // Flips the state. The toggle event fires only when a trigger exists, but the click
            // event always fires.
            _selected = !_selected;
            if (_trigger)
            {
                _trigger.isOn = _selected;
                _onToggle.Invoke(name, _selected);
            }

            _click.Invoke(name);
        }

        protected override void OnDestroy()
        {
            Set(null);
            RemoveAllListeners();
            base.OnDestroy();
        }

        void IValueField<bool>.SetValue(bool val)
        {
            selected = val;
        }

        bool IValueField<bool>.GetValue()
        {
            return selected;
        }

        public int selectedIndex
        {
            get => _selected ? 1 : 0;
            // Any index other than 1 turns it off, so 2 gives false.
            set => selected = value == 1;
        }

        public int length => 2;
    }
}
