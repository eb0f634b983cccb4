/*
 * Clickable button that finds a PButton_Dll among its children and listens to its click event.
 * When this object is active and the click status is among the interactiveType flags, it raises
 * the click again to its own listeners with this object's name. The text field and language image
 * come from that trigger, not from a child search. With autoSize on, a Style draw sizes this rect
 * to the prefab's rect and marks its sizeDelta as driven.
 */
using System;
using pure.refactor;
using pure.ui;
using pure.utils.events;
using pure.utils.input;
using UnityEngine;
using XLua;

namespace game.ui
{
    public abstract class UIButton_Dll : UIButtonCore, IUIClickable
    {
        private PButton_Dll _trigger;
        private SimpleEvent<string> _events = new SimpleEvent<string>();

        [EnumFlag, BlackList] public ButtonStatus interactiveType = ButtonStatus.Click;

        public bool autoSize;
        DrivenRectTransformTracker _track;

        protected override void DrawStyle()
        {
            // Detaches first, so the old trigger's listener is gone before base.DrawStyle runs;
            // the new trigger is looked up after it.
            set_trigger(null);

            base.DrawStyle();

            set_trigger(GetComponentInChildren<PButton_Dll>());

            // Cleared on every pass so that a size driven earlier is released when autoSize is
            // off.
            _track.Clear();
            if (autoSize)
            {
                Vector2 prefabSize = prefab.GetComponent<RectTransform>().rect.size;
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, prefabSize.x);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, prefabSize.y);
                // The tracker marks sizeDelta as driven by the prefab, so it can't be edited by
                // hand while the size is tracked.
                _track.Add(prefab, rectTransform, DrivenTransformProperties.SizeDelta);
            }
        }

        protected override TextBase GetTextField()
        {
            if (!_trigger)
                return null;
            return _trigger.text;
        }

        protected override LangImage_Dll GetLangImage()
        {
            if (!_trigger)
                return null;
            return _trigger.lang;
        }

        /// <summary>
        /// Moving the listener from the old trigger to the new one leaves only the current trigger
        /// reporting clicks.
        /// </summary>
        private void set_trigger(PButton_Dll value)
        {
            if (_trigger)
            {
                _trigger.click.RemoveListener(on_click);
            }

            _trigger = value;
            if (_trigger)
            {
                _trigger.click.AddListener(on_click);
            }
        }


        private void on_click(ButtonStatus status)
        {
            if (!this.IsActive())
                return;
            // A status that shares no flag with interactiveType gives 0 and is ignored.
            if ((interactiveType & status) == 0)
                return;
            _events.Invoke(name);
        }

        public void AddListener(Action<string> action)
        {
            _events.AddListener(action);
        }

        public void RemoveListener(Action<string> action)
        {
            _events.RemoveListener(action);
        }

        public void RemoveAllListeners()
        {
            _events.RemoveAllListeners();
        }

        public void AddListener(LuaFunction call)
        {
            _events.AddListener(call.Cast<Action<string>>());
        }

        public void RemoveListener(LuaFunction call)
        {
            _events.RemoveListener(call.Cast<Action<string>>());
        }

        void IUIClickable.ManualInvoke()
        {
            // Unlike on_click, this skips the active and interactiveType checks.
            _events.Invoke(name);
        }

        protected override void OnDestroy()
        {
            // Unhooks from the trigger and clears listeners before the base teardown.
            set_trigger(null);
            RemoveAllListeners();
            base.OnDestroy();
        }
    }
}
