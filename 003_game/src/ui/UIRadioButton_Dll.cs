/*
 * Radio button that puts a child PToggle_Dll into a PToggleGroup_Dll. The group setter updates the
 * current toggle right away. Each Style draw removes the previous toggle from the group and adds
 * the new one, and disabling or destroying the button removes it.
 */
using pure.refactor;
using pure.ui;
using UnityEngine;
using UnityEngine.UI;

namespace game.ui
{
    public abstract class UIRadioButton_Dll : UIButtonCore
    {
        [SerializeField] private PToggleGroup_Dll _group;

        private PToggle_Dll _trigger;

        public PToggleGroup_Dll group
        {
            get => _group;
            set
            {
                if (_group != value)
                {
                    _group = value;
                    if (_trigger)
                    {
                        _trigger.group = _group;
                    }
                }
            }
        }

        public bool isOn => _trigger && _trigger.isOn;

        protected override void DrawStyle()
        {
            SetToggleTrigger(null);
            base.DrawStyle();
            SetToggleTrigger(GetComponentInChildren<PToggle_Dll>());
        }

        private void SetToggleTrigger(PToggle_Dll value)
        {
            if (_trigger)
            {
                // Takes the old toggle out of the group before switching.
                _trigger.group = null;
            }

            _trigger = value;
            if (_trigger)
            {
                _trigger.group = group;
            }
        }

        protected override void OnDisable()
        {
            // After disabling, _trigger is null until the next Style draw, so isOn reads false and
            // group changes reach no toggle.
            SetToggleTrigger(null);
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            SetToggleTrigger(null);
            base.OnDestroy();
        }
    }
}
