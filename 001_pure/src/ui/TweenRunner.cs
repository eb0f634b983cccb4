/*
 * Drives a struct tween on a coroutine owned by a MonoBehaviour. Init sets the owner, and
 * StartTween stops any running coroutine before starting run, which passes TweenValue a 0..1
 * fraction each frame. Init must come before StartTween or StopTween.
 */
using System.Collections;
using UnityEngine;

namespace pure.ui
{
    /// <summary>
    /// Plays one ITweenValue at a time on a coroutine of its owner; starting a new tween stops the
    /// old one. An inactive owner jumps straight to the end value.
    /// </summary>
    public class TweenRunner<T> where T : struct, ITweenValue
    {
        private MonoBehaviour _owner;
        private Coroutine _tween;

        public void Init(MonoBehaviour owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// info is a struct copy, so callbacks must be added before this call; changes made to the
        /// caller's copy afterwards do not reach the running tween.
        /// </summary>
        public void StartTween(T info)
        {
            StopTween();
            // Unity does not run coroutines on inactive objects, so the value is set to its end at
            // once.
            if (!_owner.gameObject.activeInHierarchy)
            {
                info.TweenValue(1f);
                return;
            }

            _tween = _owner.StartCoroutine(run(info));
        }

        public void StopTween()
        {
            if (_tween != null)
            {
                _owner.StopCoroutine(_tween);
                _tween = null;
            }
        }

        private static IEnumerator run(T info)
        {
            if (!info.ValidTarget())
                yield break;
            float elapsed = 0f;
            // Time is added before each call, so the first frame is already past 0: duration 0.5
            // with 0.2 s frames gives 0.4, 0.8, then 1 (1.2 clamped). A duration of 0 or less
            // skips the loop.
            while (elapsed < info.duration)
            {
                elapsed += info.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                info.TweenValue(Mathf.Clamp01(elapsed / info.duration));
                yield return null;
            }

            // Ends exactly on the end value, even when the loop already reached it.
            info.TweenValue(1f);
        }
    }

    public struct FloatTween : ITweenValue
    {
        private System.Action<float> _target;

        public float startValue { get; set; }
        public float targetValue { get; set; }
        public float duration { get; set; }
        public bool ignoreTimeScale { get; set; }

        public void TweenValue(float floatPercentage)
        {
            // Mathf.Lerp clamps the fraction, and with no callback nothing happens.
            _target?.Invoke(Mathf.Lerp(startValue, targetValue, floatPercentage));
        }

        public void AddOnChangedCallback(System.Action<float> callback)
        {
            // Callbacks combine, so every added one runs on each step.
            _target += callback;
        }

        public bool ValidTarget()
        {
            return _target != null;
        }
    }

    public struct Vector2Tween : ITweenValue
    {
        private System.Action<Vector2> _target;

        public Vector2 startValue { get; set; }
        public Vector2 targetValue { get; set; }
        public float duration { get; set; }
        public bool ignoreTimeScale { get; set; }

        public void TweenValue(float floatPercentage)
        {
            _target?.Invoke(Vector2.Lerp(startValue, targetValue, floatPercentage));
        }

        public void AddOnChangedCallback(System.Action<Vector2> callback)
        {
            _target += callback;
        }

        public bool ValidTarget()
        {
            return _target != null;
        }
    }
}
