/*
 * A component tween: Play restarts a coroutine that calls TweenValue with a 0..1 fraction each
 * frame. TweenValue writes only the flagged members and writes the others back unchanged. Alpha
 * and colour act on a CanvasGroup or Graphic on the same object, if one is present.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace pure.ui
{
    /// <summary>
    /// Tweens its own RectTransform (position, scale, z rotation), CanvasGroup alpha or Graphic
    /// colour from the "from" to the "to" values, for the members set in parameter.
    /// </summary>
    public abstract class UITween_Dll : MonoBehaviour, ITweenValue
    {
        public UITweenParameter parameter = UITweenParameter.X | UITweenParameter.Y;
        [SerializeField] private float _duration = 0.3f;
        [SerializeField] private bool _ignoreTimeScale = true;
        public Vector2 fromPosition, toPosition;
        public Vector2 fromScale = Vector2.one, toScale = Vector2.one;
        public float fromRotate, toRotate;
        public float fromAlpha, toAlpha = 1f;
        public Color fromColor = Color.white, toColor = Color.white;

        private Coroutine _running;

        public float duration => _duration;
        public bool ignoreTimeScale => _ignoreTimeScale;

        public void Play()
        {
            Stop();
            _running = StartCoroutine(run());
        }

        public void Stop()
        {
            if (_running != null)
            {
                StopCoroutine(_running);
                _running = null;
            }
        }

        /// <summary>
        /// Each frame is applied before time is added, so the first frame shows exactly the from
        /// values: duration 0.5 with 0.25 s frames gives 0, 0.5, then the final 1. A duration of 0
        /// goes straight to 1.
        /// </summary>
        private IEnumerator run()
        {
            float elapsed = 0f;
            while (elapsed < _duration)
            {
                TweenValue(elapsed / _duration);
                yield return null;
                elapsed += _ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            }

            TweenValue(1f);
            // Cleared so that a later Stop has no finished coroutine to stop.
            _running = null;
        }

        public void TweenValue(float p)
        {
            var rt = transform as RectTransform;
            // Position is tweened only on a RectTransform, through anchoredPosition.
            if (rt)
            {
                var pos = rt.anchoredPosition;
                if ((parameter & UITweenParameter.X) != 0) pos.x = Mathf.Lerp(fromPosition.x, toPosition.x, p);
                if ((parameter & UITweenParameter.Y) != 0) pos.y = Mathf.Lerp(fromPosition.y, toPosition.y, p);
                rt.anchoredPosition = pos;
            }

            var scale = transform.localScale;
            if ((parameter & UITweenParameter.ScaleX) != 0) scale.x = Mathf.Lerp(fromScale.x, toScale.x, p);
            if ((parameter & UITweenParameter.ScaleY) != 0) scale.y = Mathf.Lerp(fromScale.y, toScale.y, p);
            transform.localScale = scale;
            // Replaces the whole local rotation, so any x or y rotation is lost while this flag is
            // set.
            if ((parameter & UITweenParameter.RotateZ) != 0)
                transform.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(fromRotate, toRotate, p));
            if ((parameter & UITweenParameter.Alpha) != 0)
            {
                // Looked up on each call; with no CanvasGroup the alpha flag does nothing.
                var group = GetComponent<CanvasGroup>();
                if (group) group.alpha = Mathf.Lerp(fromAlpha, toAlpha, p);
            }

            if ((parameter & UITweenParameter.Color) != 0)
            {
                var graphic = GetComponent<Graphic>();
                if (graphic) graphic.color = Color.Lerp(fromColor, toColor, p);
            }
        }

        public bool ValidTarget()
        {
            // Unity's bool conversion makes this false once the component is destroyed.
            return this;
        }
    }
}
