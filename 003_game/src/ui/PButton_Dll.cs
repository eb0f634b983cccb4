/*
 * Reports left-button presses, releases and clicks through the click event with a ButtonStatus,
 * and also treats a submit as a click. Press also plays the sound through the canvas manager.
 * Press and Release check only IsActive, so they fire even when the button is not interactable,
 * while Click needs it both active and interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using pure.utils.events;
using pure.utils.input;
using pure.ui;
namespace game.ui
{
    public abstract class PButton_Dll : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public AudioSource sound;

        public LangImage_Dll lang;

        public PText_Dll text;

        /// <summary>
        /// Read-only, so every listener attaches to this one instance.
        /// </summary>
        public SimpleEvent<ButtonStatus> click { get; } = new SimpleEvent<ButtonStatus>();

        void on_click()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            click.Invoke(ButtonStatus.Click);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            if (!IsActive() || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            play_sound(eventData);
            click.Invoke(ButtonStatus.Press);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);

            if (!IsActive() || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            click.Invoke(ButtonStatus.Release);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            on_click();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            on_click();

            // on_click applies its own check first; this check only decides whether to show the
            // pressed state.
            if (!IsActive() || !IsInteractable())
                return;

            DoStateTransition(SelectionState.Pressed, false);
        }

        void play_sound(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            game.mediator.CanvasManager.PlaySound(sound);
        }
    }
}
