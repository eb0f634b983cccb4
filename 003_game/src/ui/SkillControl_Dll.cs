/*
 * Routes pointer input for one skill button to one of two trigger children, chosen by a locate
 * mode set from outside. Awake gives both triggers a back-reference so they can read slot, slot
 * set and availability. OnEnable hides both, and reset_trigger then shows only the one matching
 * the mode. Values arrive through the IValueField setters: an int pair for slot and slot set, an
 * int for the mode, and a bool for availability, which is also pushed to the followed entity's
 * operation. Every pointer handler and ManualInvoke forwards to the current trigger and does
 * nothing when none is set.
 */
using game.ai.machine.vo;
using game.manager;
using pure.lua;
using pure.ui;
using pure.utils.debug;
using pure.utils.events;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;

namespace game.ui
{
    public abstract partial class SkillControl_Dll : UIBehaviour, IUIElement,
        IValueField<LuaStruct<int, int>>,
        IValueField<bool>,
        IValueField<int>,
        IPointerDownHandler,
        IPointerUpHandler,
        IDragHandler,
        IPointerExitHandler,
        IUIPressable,
        IEventDispatcher<string, bool>,
        ILuaEvent
    {
        /// <summary>
        /// Holds the enum default until the int setter changes it; ManualLocate selects the
        /// joystick and any other mode selects the presser.
        /// </summary>
        private SkillLocateMode _mode;
        public SkillTriggerJoystick_Dll joystick;
        public SkillTriggerNormal_Dll presser;
        private SkillTriggerBase _trigger;

        internal int slot { get; private set; }
        internal int slotSet { get; private set; }
        internal bool available { get; private set; }

        string IUIElement.name => base.name;
        Transform IUIElement.transform => base.transform;

        protected override void Awake()
        {
            if (joystick) joystick.set_control(this);
            if (presser) presser.set_control(this);
        }

        protected override void OnEnable()
        {
            set_active(joystick, false);
            set_active(presser, false);
            reset_trigger();
        }

        private static void set_active(Component c, bool val)
        {
            if (!c) return;
            GameObjectUtils.SetActive(c.gameObject, val);
        }

        private void reset_trigger()
        {
            SkillTriggerBase t;
            if (_mode == SkillLocateMode.ManualLocate)
                t = joystick;
            else
                t = presser;

            // Returning when unchanged avoids hiding and reshowing the same trigger.
            if (t == _trigger) return;

            if (_trigger) set_active(_trigger, false);
            _trigger = t;
            if (_trigger) set_active(_trigger, true);
        }

        protected override void OnDisable()
        {
            // Cleared so that the next OnEnable's reset_trigger sees a change and reshows a
            // trigger; OnEnable has just hidden both, and a stale match would return early and
            // leave them hidden.
            _trigger = null;
        }

        void IValueField<LuaStruct<int, int>>.SetValue(LuaStruct<int, int> val)
        {
            // value0 is the slot and value1 the slot set; the triggers read both when building
            // operations.
            slot = val.value0;
            slotSet = val.value1;
        }

        void IValueField<int>.SetValue(int val)
        {
            // Equal values are skipped so reset_trigger runs only on a real change; any int is
            // cast to the enum.
            if ((int) _mode == val) return;
            _mode = (SkillLocateMode) val;
            reset_trigger();
        }

        int IValueField<int>.GetValue()
        {
            return (int) _mode;
        }

        void IValueField<bool>.SetValue(bool val)
        {
            available = val;
            var en = SceneCenter.followTarget as ai.entity.IModelEntity;
            // Uses the slot from the last pair setter, so the pair should arrive before
            // availability for the right slot to be toggled.
            if (en != null) en.operation.SetSlotActive(slot, val);
        }

        bool IValueField<bool>.GetValue()
        {
            return available;
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (_trigger) _trigger.OnPointerDown(eventData);
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            if (_trigger) _trigger.OnPointerUp(eventData);
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (_trigger) _trigger.OnDrag(eventData);
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if (_trigger) _trigger.OnPointerExit(eventData);
        }

        void IUIPressable.ManualInvoke(bool on)
        {
            if (_trigger) _trigger.OnManualTrigger(on);
        }
    }
}
