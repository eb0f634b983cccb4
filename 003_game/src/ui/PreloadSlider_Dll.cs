/*
 * Forwards a float value into the assigned Slider and reads it back, returning 0 when no slider is
 * set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using pure.ui;
using XLua;
using pure.database;
using pure.utils.events;

namespace game.ui {
  /// <summary>
  /// 用于预加载进度显示
  /// </summary>
  public abstract class PreloadSlider_Dll : UIBehaviour, IUIElement, IValueField<float> {
    public Slider slider;


    void IValueField<float>.SetValue(float val) {
      if (slider) {
        slider.value = val;
      }
    }

    float IValueField<float>.GetValue() {
      if (!slider) {
        return 0f;
      }

      return slider.value;
    }

    string IUIElement.name => name;

    Transform IUIElement.transform => transform;
  }
}
