/*
 * Range-bar control that keeps a clamped float value, a range, a direction, tween settings and
 * caption text, and pushes them to a child PBar_Dll when it draws. Setters record changes as
 * invalidation flags: Data for the value and text, and Render for direction, tween, range and
 * wholeNumber. Draw then runs Style, Render, TextStyle and Data in that order. A Style pass finds
 * the bar, copies every setting and the value to it, and then marks Data and Render ahead of their
 * checks. The interfaces expose the value as float, wholeNumber as bool, the caption as string,
 * and the range.
 */
using System;
using pure.refactor;
using pure.ui;
using pure.utils.task;
using UnityEngine;
using UnityEngine.UI;

namespace game.ui
{
    public abstract class UIBar_Dll : UICore,
        IValueField<float>,
        IRangeField<float>,
        IValueField<bool>,
        IValueField<string>
    {
        /// <summary>
        /// The value setter clamps and rounds, but this serialized default reaches the bar
        /// unchecked through DrawStyle.
        /// </summary>
        [SerializeField] private float _value = 0.5f;

        [SerializeField] private Slider.Direction _direction;

        [SerializeField] [HideInInspector] private float _tweenDuration = 0.5f;

        /// <summary>
        /// These public fields don't invalidate when written directly, so a change reaches the bar
        /// only on the next Render or Style draw.
        /// </summary>
        public PBar_Dll.TweenMode tweenMode;
        public float minValue;
        public float maxValue = 1f;
        public bool wholeNumber;
        [SerializeField] private TextStyle _textStyle = new TextStyle();

        /// <summary>
        /// Not serialized, and only the string SetValue changes it, so it starts empty after every
        /// load.
        /// </summary>
        private string _text = string.Empty;

        /// <summary>
        /// Assigned only in DrawStyle, so it stays null until the first Style draw.
        /// </summary>
        [NonSerialized] private PBar_Dll _bar;

        public float value
        {
            get => _value;
            set
            {
                // Clamp first, then round: with range 0 to 10 and wholeNumber on, 12.6 becomes 10,
                // and 2.5 becomes 2 because Mathf.Round sends halves to the even integer.
                value = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumber)
                {
                    value = Mathf.Round(value);
                }

                // An exact float comparison, so only a different result flags Data.
                if (!_value.Equals(value))
                {
                    _value = value;
                    Invalidate(InvalidateType.Data);
                }
            }
        }

        public Slider.Direction direction
        {
            get => _direction;
            set
            {
                if (_direction != value)
                {
                    _direction = value;
                    Invalidate(InvalidateType.Render);
                }
            }
        }

        public float tweenDuration
        {
            get => _tweenDuration;
            set
            {
                // Negative durations are stored as 0.
                value = value < 0 ? 0 : value;
                if (!_tweenDuration.Equals(value))
                {
                    _tweenDuration = value;
                    Invalidate(InvalidateType.Render);
                }
            }
        }

        public float normalizedValue
        {
            get
            {
                if (!_bar)
                {
                    return 0f;
                }

                return _bar.normalizedValue;
            }
        }


        /// <summary>
        /// Data comes last, so the bar gets its range and direction before the new value.
        /// </summary>
        protected override void Draw()
        {
            if (IsInvalidate(InvalidateType.Style))
            {
                DrawStyle();

                Invalidate(InvalidateType.Data, false);
                Invalidate(InvalidateType.Render, false);
            }

            if (IsInvalidate(InvalidateType.Render))
            {
                draw_setting();
            }

            if (IsInvalidate(InvalidateType.TextStyle))
            {
                draw_textstyle();
            }

            if (IsInvalidate(InvalidateType.Data))
            {
                draw_data();
            }
        }

        protected override void DrawStyle()
        {
            base.DrawStyle();
            // GetComponentInChildren also checks this object, and by default it looks only at
            // active objects.
            _bar = GetComponentInChildren<PBar_Dll>();
            // This method and draw_setting both copy min, max, wholeNumber, the direction and the
            // tween values to the bar.
            _bar.maxValue = maxValue;
            _bar.minValue = minValue;
            _bar.wholeNumber = wholeNumber;
            _bar.direction = direction;
            _bar.tweenDuraton = tweenDuration;
            _bar.tweenMode = tweenMode;
            _bar.SetValue(_value);
        }

        private void draw_data()
        {
            // This method depends on _bar having been found by an earlier Style draw.
            _bar.value = _value;
            if (_bar.textfield)
            {
                _bar.textfield.text = _text;
            }
        }

        private void draw_textstyle()
        {
            if (_bar && _bar.textfield)
            {
                _textStyle.Validate(_bar.textfield);
            }
        }

        private void draw_setting()
        {
            if (_bar)
            {
                _bar.maxValue = maxValue;
                _bar.minValue = minValue;
                _bar.wholeNumber = wholeNumber;
                _bar.direction = _direction;
                _bar.tweenMode = tweenMode;
                _bar.tweenDuraton = _tweenDuration;
            }
        }


        void IValueField<float>.SetValue(float val)
        {
            value = val;
        }

        float IValueField<float>.GetValue()
        {
            return _value;
        }

        void IValueField<bool>.SetValue(bool val)
        {
            // Only Render is flagged, so the stored value isn't re-rounded until the next value
            // assignment.
            wholeNumber = val;
            Invalidate(InvalidateType.Render);
        }

        bool IValueField<bool>.GetValue()
        {
            return wholeNumber;
        }

        void IValueField<string>.SetValue(string val)
        {
            if (_text != val)
            {
                _text = val;
                Invalidate(InvalidateType.Data);
            }
        }

        string IValueField<string>.GetValue()
        {
            // This reads the bar's text field, not _text, so it returns empty before the first
            // draw even after SetValue.
            if (!_bar || !_bar.textfield)
                return string.Empty;
            return _bar.textfield.text;
        }

        void IRangeField<float>.SetRange(float min, float max)
        {
            // The range is stored as given, and _value isn't clamped to it until the next value
            // assignment.
            minValue = min;
            maxValue = max;
            Invalidate(InvalidateType.Render);
        }

        void IRangeField<float>.GetRange(out float min, out float max)
        {
            min = minValue;
            max = maxValue;
        }
    }
}
