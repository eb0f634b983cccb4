/*
 * A clickable tab that reports selection through changeHandler and shows its state by fading
 * graphic and recoloring targetText. A left click on an active, unselected tab only raises
 * changeHandler. _isOn changes only when code sets isOn, which then updates the visuals and raises
 * the event again. ForseDisabled clears the state without raising anything.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using pure.ui;
using pure.utils.events;
using XLua;

namespace game.ui {
  public abstract class PTab_Dll : UIBehaviour, IPointerClickHandler, IPointerDownHandler, IUIClickable {
    [Serializable]
    public class TabEvent : UnityEvent<PTab_Dll> {
    }

    public TabEvent changeHandler { get; } = new TabEvent();

    [SerializeField]
    public Graphic graphic;

    public GameObject redpoint;
    public AudioSource sound;

    //グループ内のインデックス
    [NonSerialized]
    internal int index;

    [NonSerialized]
    private bool _isOn;

    public bool isOn {
      get { return _isOn; }
      set {
        if (_isOn != value) {
          _isOn = value;
          // With no transition the fade is instant; otherwise it lasts 0.1 seconds.
          update_render(tabTransition == Toggle.ToggleTransition.None);
          if (_isOn) {
            trigger_click();
          }
        }
      }
    }

    public Toggle.ToggleTransition tabTransition = Toggle.ToggleTransition.Fade;

    public Color textColor = Color.white;

    public Color selectedTextColor = Color.black;

    public TextBase targetText;
    public LangImage_Dll img;

    public virtual void OnPointerClick(PointerEventData eventData) {
      // Button 0 is the left button; other buttons are ignored.
      if (eventData.button != 0) {
        return;
      }

      internal_toggle();
    }

    private void internal_toggle() {
      if (!IsActive()) {
        return;
      }

      // Clicking an already selected tab does nothing, so a click never switches a tab off.
      if (_isOn) {
        return;
      }

      trigger_click();
    }

    private void trigger_click() {
      if (changeHandler != null) {
        changeHandler.Invoke(this);
      }
    }

    void update_render(bool instant) {
      //hide/show
      if (graphic) {
        graphic.CrossFadeAlpha(_isOn ? 1f : 0f, instant ? 0f : 0.1f, true);
      }

      if (targetText) {
        targetText.color = _isOn ? selectedTextColor : textColor;
      }
    }

    internal void ForseDisabled() {
      // Turns the tab off and snaps the visuals without notifying listeners.
      _isOn = false;
      update_render(true);
    }

    public void OnPointerDown(PointerEventData eventData) {
      if (eventData.button != 0) {
        return;
      }

      // Plays the click sound on press rather than on release.
      game.mediator.CanvasManager.PlaySound(sound);
    }

    public void RemoveAllListeners() {
    }

    public void AddListener(Action<string> action) {
    }

    public void RemoveListener(Action<string> action) {
    }

    public void AddListener(LuaFunction call) {
    }

    public void RemoveListener(LuaFunction call) {
    }

    public void ManualInvoke() {
      // Raises changeHandler whatever the current state is.
      if (changeHandler != null) {
        changeHandler.Invoke(this);
      }
    }
  }
}
