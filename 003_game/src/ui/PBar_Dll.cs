/*
 * Drives a two-layer progress bar with an over bar and a base bar. Each bar is either a Filled
 * PImage_Dll or a RectTransform whose anchors stretch along one axis. Setting value clamps and
 * optionally rounds, then animates the change when tweenMode allows it. SetValue, direction
 * changes and OnEnable instead redraw both bars at once and stop any tween. During a tween one bar
 * jumps to the new ratio and the other animates towards it through a FloatTween calling
 * set_bar_ratio; parent containers and images are looked up from the bar rects on the first draw.
 */
using pure.ui;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace game.ui
{
    public abstract class PBar_Dll : UIBehaviour
    {
        public TextBase textfield;

        Slider.Direction _direction;

        public Slider.Direction direction
        {
            get { return _direction; }
            set
            {
                if (_direction != value)
                {
                    _direction = value;
                    draw_no_tween();
                }
            }
        }

        [NonSerialized]
        public PBar_Dll.TweenMode tweenMode;

        [SerializeField]
        RectTransform _overRect;
        [SerializeField]
        RectTransform _baseRect;

        [NonSerialized]
        public bool wholeNumber;

        [NonSerialized]
        public float minValue = 0;

        [NonSerialized]
        public float maxValue = 1;

        [NonSerialized]
        public float tweenDuraton = 0.5f;

        float _value = 0.5f;

        /// <summary>
        /// 0 for horizontal directions and 1 for vertical; it picks the anchor component to change.
        /// </summary>
        private int axis
        {
            get
            {
                return (_direction == Slider.Direction.LeftToRight || _direction == Slider.Direction.RightToLeft) ? 0 : 1;
            }
        }

        /// <summary>
        /// RightToLeft and TopToBottom fill from the far end.
        /// </summary>
        private bool reverseValue
        {
            get { return _direction == Slider.Direction.RightToLeft || _direction == Slider.Direction.TopToBottom; }
        }

        public RectTransform overRect
        {
            get { return _overRect; }
            set { _overRect = value; }
        }

        public RectTransform baseRect
        {
            get { return _baseRect; }
            set { _baseRect = value; }
        }

        public float normalizedValue
        {
            get
            {
                // A zero range reports 0 instead of dividing by zero; otherwise min 0, max 10 and
                // value 2.5 give 0.25.
                if (Mathf.Approximately(minValue, maxValue))
                    return 0;
                return Mathf.InverseLerp(minValue, maxValue, _value);
            }
            set
            {
                // Goes through value, so it clamps, rounds and may tween.
                this.value = Mathf.Lerp(minValue, maxValue, value);
            }
        }

        public float value
        {
            get { return _value; }
            set
            {
                value = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumber)
                {
                    value = Mathf.Round(value);
                }
                if (!value.Equals(_value))
                {
                    // The sign of delta chooses which mode applies, and its size sets where the
                    // tween starts.
                    var delta = value - _value;
                    _value = value;
                    draw_ratio(delta);
                }
            }
        }

        /// <summary>
        /// Same clamping and rounding as value, but it redraws immediately with no tween.
        /// </summary>
        public void SetValue(float val)
        {
            val = Mathf.Clamp(val, minValue, maxValue);
            if (wholeNumber)
            {
                val = Mathf.Round(val);
            }

            if (!_value.Equals(val))
            {
                _value = val;
                draw_no_tween();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            draw_no_tween();
        }

        TweenRunner<FloatTween> _tweener = new TweenRunner<FloatTween>();

        RectTransform _overContainerRect;
        PImage_Dll _overImage;
        RectTransform _baseContainerRect;
        PImage_Dll _baseImage;

        bool _referenceCached;

        void ensure_reference()
        {
            if (!_referenceCached)
            {


                // Runs only on the first call; the flag is never cleared in this class, so rects
                // assigned later through overRect or baseRect are not re-cached.
                cache_reference(_baseRect, ref _baseContainerRect, out _baseImage);
                cache_reference(_overRect, ref _overContainerRect, out _overImage);

                _referenceCached = true;
            }
        }

        static void cache_reference(RectTransform rt, ref RectTransform parent, out PImage_Dll img)
        {
            if (rt)
            {
                var trans = rt.transform;
                img = rt.GetComponent<PImage_Dll>();
                // When the bar has no parent, img is set but parent keeps whatever it held, and
                // update_graphic draws nothing without a container.
                if (trans.parent)
                {
                    parent = rt.parent.GetComponent<RectTransform>();
                    return;
                }
            }
            else
            {
                parent = null;
                img = null;
            }
        }

        void draw_ratio(float delta)
        {
            // Outside play mode, changes are drawn immediately.
            if (!Application.isPlaying)
            {
                draw_no_tween();
                return;
            }

            // tweenMode is a flag set: Increase animates rises, Decrease animates drops, both
            // together animate either way, and 0 draws every change at once.
            if (delta > 0)
            {
                if ((tweenMode & PBar_Dll.TweenMode.Increase) != 0)
                {
                    draw_tween(delta);
                }
                else
                {
                    draw_no_tween();
                }
            }
            else if (delta < 0)
            {
                if ((tweenMode & PBar_Dll.TweenMode.Decrease) != 0)
                {
                    draw_tween(delta);
                }
                else
                {
                    draw_no_tween();
                }
            }
        }

        bool _tweenbar;

        void draw_tween(float delta)
        {
            ensure_reference();
            _tweener.Init(this);
            // Works in normalized units: with min 0 and max 10, a value going from 4 to 7 gives s
            // 0.1, delta 0.3 and r 0.7, so the tween runs from 0.4 to 0.7.
            var s = 1.0f / (maxValue - minValue);
            delta = delta * s;
            var r = (_value - minValue) * s;
            if (delta > 0)
            {
                // On a rise, the base bar jumps to the new ratio and the over bar animates up to
                // it; on a drop, the over bar jumps down and the base bar animates down.
                update_graphic(_baseContainerRect, _baseRect, _baseImage, r, reverseValue, axis);
                _tweenbar = true;
            }
            else
            {
                update_graphic(_overContainerRect, _overRect, _overImage, r, reverseValue, axis);
                _tweenbar = false;
            }

            var val = new FloatTween()
            {
                duration = tweenDuraton,
                startValue = r - delta,
                targetValue = r
            };

            val.AddOnChangedCallback(set_bar_ratio);

            _tweener.StartTween(val);
        }

        void set_bar_ratio(float d)
        {
            // _tweenbar records which bar draw_tween left to animate.
            if (_tweenbar)
            {
                update_graphic(_overContainerRect, _overRect, _overImage, d, reverseValue, axis);
                return;
            }
            update_graphic(_baseContainerRect, _baseRect, _baseImage, d, reverseValue, axis);
        }

        void draw_no_tween()
        {
            // Stops any running tween so it cannot overwrite the direct draw.
            _tweener.StopTween();
            ensure_reference();
            var ratio = normalizedValue;
            update_graphic(_overContainerRect, _overRect, _overImage, ratio, reverseValue, axis);
            update_graphic(_baseContainerRect, _baseRect, _baseImage, ratio, reverseValue, axis);
        }

        static void update_graphic(RectTransform container, RectTransform bar, PImage_Dll img, float ratio, bool reverse, int axis)
        {

            if (container)
            {
                Vector2 anchorMin = Vector2.zero;
                Vector2 anchorMax = Vector2.one;

                // A Filled image only gets fillAmount; its anchors are left alone.
                if (img && img.type == Image.Type.Filled)
                {
                    img.fillAmount = ratio;
                    return;
                }
                else if (bar)
                {
                    if (reverse)
                    {
                        // Ratio 0.25 on LeftToRight gives anchors (0,0) to (0.25,1), and on
                        // RightToLeft (0.75,0) to (1,1); the other axis always spans 0 to 1.
                        anchorMin[axis] = 1 - ratio;
                    }
                    else
                    {
                        anchorMax[axis] = ratio;
                    }

                    bar.anchorMin = anchorMin;
                    bar.anchorMax = anchorMax;
                }

            }
        }

        [Flags]
        public enum TweenMode
        {
            Increase = 1,
            Decrease = 2
        }
    }
}
