/*
 * Keeps a list of PToggle_Dll members so that at most one is on, and exposes the index of the
 * first one on as an int value. Toggles join through RegisterToggle and leave through
 * UnregisterToggle. NotifyToggleOn turns the others off and raises the string event, carrying the
 * group's name, only when the selected index changed. Listeners may be C# delegates or Lua
 * functions cast to the same delegate type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using pure.ui;
using pure.utils.events;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;

namespace game.ui {
  [DisallowMultipleComponent]
  public abstract class PToggleGroup_Dll : UIBehaviour, IUIElement, IUIChangable, IValueField<int> {
    [SerializeField] private bool _allowSwitchOff;

    private List<PToggle_Dll> _toggles = new List<PToggle_Dll>();

    private SimpleEvent<string> _event = new SimpleEvent<string>();

    public bool allowSwitchOff {
      get { return _allowSwitchOff; }
      set { _allowSwitchOff = value; }
    }


    private void ValidateToggleIsInGroup(PToggle_Dll toggle) {
      // Throws ArgumentException for null or for a toggle that was never registered.
      if (toggle == null || !_toggles.Contains(toggle)) {
        throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", new object[] { toggle, this }));
      }
    }

    /// <summary>
    /// 通知toggle开启
    /// </summary>
    /// <param name="toggle"></param>
    public void NotifyToggleOn(PToggle_Dll toggle) {
      ValidateToggleIsInGroup(toggle);
      // The index is captured before the change, so the event fires only when the selection
      // actually moves.
      var val = get_value();
      for (var i = 0; i < this._toggles.Count; i++) {
        if (!(this._toggles[i] == toggle)) {
          this._toggles[i].isOn = false;
        }
      }

      var nv = get_value();
      if (val != nv) {
        _event.Invoke(name);
      }
    }

    /// <summary>
    /// 注销toggle
    /// </summary>
    /// <param name="toggle"></param>
    public void UnregisterToggle(PToggle_Dll toggle) {
      if (this._toggles.Contains(toggle)) {
        this._toggles.Remove(toggle);
      }
    }

    /// <summary>
    /// 注册 toggle
    /// </summary>
    /// <param name="toggle"></param>
    public void RegisterToggle(PToggle_Dll toggle) {
      // Duplicates are ignored, so a toggle appears in the list once.
      if (this._toggles.Contains(toggle)) {
        return;
      }
      this._toggles.Add(toggle);
      if (_allowSwitchOff) {
        return;
      }

      // Unless switching off is allowed, the first toggle registered is turned on so the group
      // starts with a selection.
      if (_toggles.Count == 1) {
        toggle.isOn = true;
      }
    }

    public bool AnyTogglesOn() {
      return this._toggles.Find((PToggle_Dll x) => {
        return x.isOn;
      }) != null;
    }

    public IEnumerable<PToggle_Dll> ActiveToggles() {
      return from x in this._toggles
        where x.isOn
        select x;
    }

    public void SetAllTogglesOff() {
      // The flag reads true while the toggles are turned off and is put back afterwards.
      var savedAllowSwitchOff = this._allowSwitchOff;
      this._allowSwitchOff = true;
      for (var i = 0; i < this._toggles.Count; i++) {
        this._toggles[i].isOn = false;
      }

      this._allowSwitchOff = savedAllowSwitchOff;
    }


    public void RemoveAllListeners() {
      _event.RemoveAllListeners();
    }

    public void AddListener(Action<string> action) {
      _event.AddListener(action);
    }

    public void RemoveListener(Action<string> action) {
      _event.RemoveListener(action);
    }

    public void AddListener(LuaFunction call) {
      _event.AddListener(call.Cast<Action<string>>());
    }

    public void RemoveListener(LuaFunction call) {
      _event.RemoveListener(call.Cast<Action<string>>());
    }

    void IValueField<int>.SetValue(int val) {
      // Out-of-range indices, including -1, are ignored rather than clearing the group.
      if (val < 0 || val >= _toggles.Count) {
        return;
      }

      // Sets each toggle directly; the group's event is not invoked here.
      for (var i = 0; i < _toggles.Count; i++) {
        _toggles[i].isOn = (i == val);
      }
    }

    int IValueField<int>.GetValue() {
      return get_value();
    }


    /// <summary>
    /// Returns the index of the first toggle that is on, or -1 when none is.
    /// </summary>
    private int get_value() {
      for (var i = 0; i < _toggles.Count; i++) {
        if (_toggles[i].isOn) {
          return i;
        }
      }

      return -1;
    }

    protected override void OnDisable() {
      // Disabling forgets every member, so toggles must register again.
      _toggles.Clear();
    }

    protected override void OnDestroy() {
      RemoveAllListeners();
    }

    string IUIElement.name => name;

    Transform IUIElement.transform => transform;
  }
}
