/*
 * Base for the trigger components that SkillControl_Dll forwards pointer events to. It holds the
 * owning control, set in the control's Awake, and exposes its slot, slot set and availability,
 * falling back to 0 or false without a control. get_io returns the followed model entity's IO, or
 * null. The virtual handlers do nothing unless overridden.
 */
using game.ai.entity;
using game.ai.machine.vo;
using game.manager;
using game.physic;
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;

namespace game.ui
{
    public abstract class SkillTriggerBase : UIBehaviour
    {
        private SkillControl_Dll _ctrl;

        internal bool available => _ctrl && _ctrl.available;
        internal int slot => _ctrl ? _ctrl.slot : 0;
        internal int slotSet => _ctrl ? _ctrl.slotSet : 0;

        internal void set_control(SkillControl_Dll ctrl)
        {
            _ctrl = ctrl;
        }

        protected static IAuxIO get_io()
        {
            var io = SceneCenter.followTarget as IModelEntity;
            return io?.io;
        }

        protected internal virtual void OnPointerDown(PointerEventData evt)
        {
        }

        protected internal virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        protected internal virtual void OnDrag(PointerEventData eventData)
        {
        }

        protected internal virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        protected internal virtual void OnManualTrigger(bool on)
        {
        }
    }
}
