/*
 * Closes its panel when the user touches outside it, according to policy flags for press, release
 * and click. On show it subscribes to scene touch events and records the open time, and on hide it
 * unsubscribes. A touch is ignored in the first 0.3 seconds after opening, while paused, or when
 * an exception applies. Otherwise a touch point outside the panel's rect hides the panel.
 */
using game.ai.entity;
using game.mediator.enums;
using game.mediator.setting;
using pure.ticker;
using pure.utils.input;
using UnityEngine;
using UnityEngine.EventSystems;

namespace game.mediator.comp
{
  internal class MediatorComp_AutoCloser : MediatorCompCore
  {
    private PanelSetting_AutoClose _setting;
    private UnityEngine.Camera _camera;
    private float _openTime;
    private bool _pausing;
    private EventSystem _event;
    private bool _manual_close;
    private float _manual_close_time;

    internal MediatorComp_AutoCloser(MediatorCore mediator, PanelSetting_AutoClose setting) : base(mediator, setting)
    {
      _setting = setting;
    }

    public override void OnShow(object obj, object position, ShowHidePhase phase)
    {
      // _pausing is reset on every show call, in any phase, before the phase filter.
      _pausing = false;
      if (phase != showPhase) { return; }
      if (!_camera) { _camera = CanvasManager.uiCamera; }
      SceneIO.events.AddListener(on_touch);
      _openTime = Time.unscaledTime;
      if (!_event) { _event = EventSystem.current; }
      // The hide counts as manual unless hit_test closes the panel itself; OnHide reads this flag.
      _manual_close = true;
      _manual_close_time = 0;
    }

    private static bool is_child(Transform t, Object root)
    {
      for (; t != null; t = t.parent)
      {
        if (t == root) { return true; }
      }
      return false;
    }

    private bool has_exception()
    {
      var obj = _event ? _event.currentSelectedGameObject : null;
      if (!obj || obj==null) { return false; }
      var tran = obj.transform;
      // A selected object inside this panel always blocks the close.
      if (is_child(tran, mediator.transform)) { return true; }
      if (_setting.exceptions != null)
      {
        for (int i = 0; i < _setting.exceptions.Length; i++)
        {
          // An exception panel blocks closing while it is active and holds the selection. It also
          // blocks for 0.3 seconds after it was hidden by anything other than its own outside
          // touch.
          var med = PanelManager.GetMediator(_setting.exceptions[i]);
          if (med.transform)
          {
            if (med.active && is_child(tran, med.transform))
            {
              return true;
            }
            var comp = med.GetMediatorComponent<MediatorComp_AutoCloser>();
            if (comp != null && Time.unscaledTime - comp._manual_close_time < 0.3f)
            {
              return true;
            }
          }
        }
      }
      return false;
    }

    private void on_touch(TouchInfo evt)
    {
      if (has_exception()) { return; }
      if (_pausing) { return; }
      // Example: for a panel opened at 10.0, a touch at 10.2 is ignored and one at 10.4 is tested.
      if (Time.unscaledTime - _openTime < 0.3f) { return; }
      // Only the first policy flag matching the event type runs the hit test, and a touch inside
      // the panel rect does nothing.
      if ((_setting.policy & ClosePolicy.CloseAsPressOutSide) != 0 && evt.type == TouchEventType.Press)
      {
        hit_test(evt.screen);
        return;
      }
      if ((_setting.policy & ClosePolicy.CloseAsReleaseOutSide) != 0 && evt.type == TouchEventType.Release)
      {
        hit_test(evt.screen);
        return;
      }
      if ((_setting.policy & ClosePolicy.CloseAsClickOutSide) != 0 && evt.type == TouchEventType.Click)
      {
        hit_test(evt.screen);
        return;
      }
    }

    /// <summary>
    /// do not call Close here
    /// , or it will cause an infinite loop
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="phase"></param>
    public override void OnHide(object obj, ShowHidePhase phase)
    {
      // Acts only on the BeforeFade phase, whatever hidePhase is set to.
      if (phase != ShowHidePhase.BeforeFade) { return; }
      // A hide caused by hit_test stores 0 and any other hide stores the current time; the
      // exception checks of other panels compare against this value.
      _manual_close_time = _manual_close ? Time.unscaledTime : 0;
      SceneIO.events.RemoveListener(on_touch);
    }

    private void hit_test(Vector2 position)
    {
      // _camera is the UI camera captured at the first show.
      if (!RectTransformUtility.RectangleContainsScreenPoint(mediator.transform, position, _camera))
      {
        _manual_close = false;
        mediator.Hide();
      }
    }

    public override void OnPause()
    {
      _pausing = true;
    }

    public override void OnResume()
    {
      _pausing = false;
    }
  }
}
