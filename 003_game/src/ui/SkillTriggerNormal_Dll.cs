/*
 * Fires a skill straight ahead of the followed entity for as long as the button is held. Pointer
 * down or a manual trigger registers this component as a ticker on the entity's IO heap. Each Tick
 * while pressed sets a Fire operation aimed 5 units along the entity's facing. Release or exit
 * only clears the press flag, so the ticker stays registered until OnDisable or
 * ManualInvoke(false) removes it.
 */
using game.ai.entity;
using pure.ticker;
using pure.utils.input;
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;


namespace game.ui
{
    public abstract class SkillTriggerNormal_Dll : SkillTriggerBase, IJoystick, ITicker
    {
        private bool _press;
        private IAuxIO _io;

        protected override void OnDisable()
        {
            if (_io != null) _io.heap.Remove(this);
        }

        protected internal override void OnPointerDown(PointerEventData evt)
        {
            // An unavailable skill still registers the ticker, but its Tick returns at once.
            _press = available;
            _io = get_io();
            if (_io != null) _io.heap.Add(this);
        }
       
        protected internal override void OnPointerUp(PointerEventData evt)
        {
            _press = false;
        }

        protected internal override void OnPointerExit(PointerEventData evt)
        {
            _press = false;
        }

        void ITicker.Tick(double now)
        {
            if (!_press) return;
            if (_io == null) return;
            var en = _io.entity;
            // Forward rotated by the entity's orientation and scaled by 5 gives the aim point.
            var pos = en.position + VectorMath.Rotate(Vector3.forward, en.orientation) * 5;
            en.operation.Set(OperationCode.Fire, new OperationVO
            {
                opcode = OperationCode.Fire,
                io = IOAction.Click,
                world = pos,
                slot = slot,
                slotSet = slotSet
            });
        }

        protected internal override void OnManualTrigger(bool on)
        {
            if (on)
            {
                _io = get_io();
                _press = true;
                if (_io != null) _io.heap.Add(this);
            }
            else
            {
                if (_io != null) _io.heap.Remove(this);
            }
        }
    }
}
