/*
 * Implements an on/off switch that can join a PToggleGroup_Dll and shows graphic when on and self
 * when off by fading their alpha. Clicks and submit go through internal_toggle into Set. Set
 * updates _isOn, lets the group apply its rules, plays the fade and fires onValueChanged.
 * Assigning isOn from code takes the same path but sends no callback. Membership lives in _group:
 * the toggle re-registers on enable and unregisters on disable, so the group only tracks active
 * toggles. A left press plays the sound before the click arrives.
 */
using System;
using pure.utils.events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace game.ui
{
    //exclude_code_macro    game
    [RequireComponent(typeof(RectTransform))]
    public abstract class PToggle_Dll : Selectable, IPointerClickHandler, ISubmitHandler, ICanvasElement
    {
        /// <summary>
        /// None makes play_effect switch alpha at once; any other value fades over 0.1 seconds.
        /// </summary>
        public Toggle.ToggleTransition toggleTransition = Toggle.ToggleTransition.Fade;
        /// <summary>
        /// Faded to alpha 1 when on and 0 when off, while self gets the opposite, so one of the two
        /// is visible at a time.
        /// </summary>
        public Graphic graphic;
        public Graphic self;
        public AudioSource sound;
        public Toggle.ToggleEvent onValueChanged = new Toggle.ToggleEvent();

        /// <summary>
        /// Raised on every left click, whether or not the state changed; not serialized, so only
        /// code can subscribe.
        /// </summary>
        [NonSerialized]
        public readonly SimpleEvent onClick = new SimpleEvent();

        [SerializeField] private bool _isOn;

        private PToggleGroup_Dll _group;

        // Whether the toggle is currently active.
        public bool isOn
        {
            get => _isOn;

            // Goes through Set with no callback, so code that assigns isOn does not trigger
            // onValueChanged.
            set => Set(value, false);
        }

        // Group the toggle belongs to.
        public PToggleGroup_Dll group
        {
            get => _group;

            set
            {
                if (_group != value)
                {
                    // Outside play mode the assignment is dropped and _group keeps its old value.
                    if (!Application.isPlaying)
                    {
                        return;
                    }

                    SetToggleGroup(value, true);
                    play_effect(true);
                }
            }
        }

        #region Unity Life
        public virtual void Rebuild(CanvasUpdate executing)
        {
            // On the prelayout pass the current state is reported to onValueChanged even though it
            // did not change.
            if (executing != CanvasUpdate.Prelayout)
            {
                return;
            }

            onValueChanged.Invoke(_isOn);
        }

        public virtual void LayoutComplete()
        {
        }

        public virtual void GraphicUpdateComplete()
        {
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Passes false so the stored _group is kept and only re-registered; newGroup equals
            // the old group here, so the group is not notified again.
            SetToggleGroup(_group, false);
            play_effect(true);
        }

        protected override void OnDidApplyAnimationProperties()
        {
            if (graphic != null)
            {
                var oldValue = !Mathf.Approximately(graphic.canvasRenderer.GetColor().a, 0);
                if (_isOn != oldValue)
                {
                    _isOn = oldValue;
                    Set(!oldValue, true);
                }
            }

            base.OnDidApplyAnimationProperties();
        }
        #endregion

        /// <summary>
        /// Always unregisters from the current group first, then registers with the possibly new
        /// group only while active, which keeps inactive toggles out of the group.
        /// </summary>
        private void SetToggleGroup(PToggleGroup_Dll newGroup, bool setMemberValue)
        {
            var oldGroup = _group;
            if (_group != null)
            {
                _group.UnregisterToggle(this);
            }

            if (setMemberValue)
            {
                _group = newGroup;
            }

            if (_group != null && IsActive())
            {
                _group.RegisterToggle(this);
            }

            // If we are in a new group, and this toggle is on, notify group.
            // Note: Don't refer to _group as it may be deallocated by now.
            if (newGroup != null && newGroup != oldGroup && _isOn && IsActive())
            {
                newGroup.NotifyToggleOn(this);
            }
        }

        private void Set(bool value, bool sendCallback)
        {
            if (_isOn == value)
            {
                return;
            }

            // Stored before the group check so AnyTogglesOn already sees the new value.
            _isOn = value;

            if (_group != null && IsActive())
            {
                // With allowSwitchOff false, turning off the only toggle that is on is undone:
                // AnyTogglesOn returns false because _isOn is already false, so _isOn is forced
                // back to true and the group is notified.
                if (_isOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff))
                {
                    _isOn = true;
                    _group.NotifyToggleOn(this);
                }
            }

            play_effect(toggleTransition == Toggle.ToggleTransition.None);
            if (!sendCallback)
            {
                return;
            }

            onValueChanged.Invoke(_isOn);
        }

        private void play_effect(bool instant)
        {
            if (graphic != null)
            {
                // In edit mode alpha is set directly; CrossFadeAlpha is only used while playing.
                if (!Application.isPlaying)
                {
                    graphic.canvasRenderer.SetAlpha(_isOn ? 1f : 0f);
                }
                else
                {
                    graphic.CrossFadeAlpha(_isOn ? 1f : 0f, instant ? 0f : 0.1f, true);
                }
            }

            if (self == null)
            {
                return;
            }

            if (!Application.isPlaying)
            {
                self.canvasRenderer.SetAlpha(_isOn ? 0f : 1f);
            }
            else
            {
                self.CrossFadeAlpha(_isOn ? 0f : 1f, instant ? 0f : 0.1f, true);
            }
        }

        protected override void Start()
        {
            play_effect(true);
        }

        private void internal_toggle()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            Set(!_isOn, true);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Only the left button counts, and onClick fires even when internal_toggle returned
            // early because the toggle is inactive or not interactable.
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            internal_toggle();
            onClick.Invoke();
        }

        private void play_sound(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            if (sound != null)
            {
                sound.Play();
            }
        }

        /// <summary>
        /// The sound plays on press rather than on click, for the left button only, and without
        /// checking interactable.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            play_sound(eventData);
            base.OnPointerDown(eventData);
        }

        /// <summary>
        /// Keyboard or gamepad submit toggles and sends onValueChanged but does not raise onClick.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            internal_toggle();
        }

        #region Unity Destroy
        protected override void OnDisable()
        {
            // Passing null with setMemberValue false unregisters from the group but keeps _group,
            // so OnEnable can rejoin it.
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Listeners are cleared so callbacks held by these events are released with the
            // component.
            onClick.RemoveAllListeners();
            onValueChanged.RemoveAllListeners();
        }
        #endregion
    }
}
