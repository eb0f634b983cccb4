/*
 * Animates a PImage_Dll's fill amount between two values, taking _rate seconds for a full 0-to-1
 * change. SetRange tweens from min to max. If a tween is already running, it stops that tween and
 * goes from the current fill amount to the new max. The running tween is dropped when it completes
 * or when the component is disabled, and isPlaying reports whether one is held.
 */
using pure.ui;
using pure.utils.mathTools;
using pure.utils.tween;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace dl.UI
{
    /// <summary>
    ///     图片播放应用
    /// </summary>
    [ExecuteAlways]
    public class ImageTween : MonoBehaviour, IRangeField<float>
    {
        [SerializeField]
        private PImage_Dll _image;

        [SerializeField]
        private float _rate = 1.5f;
        private TweenLite<float> _tween;
        private float _start;
        private float _end;

        public bool isPlaying => _tween != null;

        /// <summary>
        ///     从当前位置开始渐变到某个比例
        /// </summary>
        /// <param name="from">范围从0～1</param>
        /// <param name="to"></param>
        private TweenLite<float> GetTweem(float from, float to)
        {
            if (!_image) return null;
            // Duration scales with distance: with the default 1.5, going from 0.2 to 0.8 takes 0.9
            // s.
            return TweenLite<float>.Obtain()
                .OnExecute(OnFillAmountUpdate)
                .OnComplete(OnComplete)
                .SetDuration(_rate * Mathf.Abs(from - to))
                .SetStartValue(from)
                .SetEndValue(to)
                .Play();
        }

        private void OnFillAmountUpdate(float v)
        {
            if (!_image) return;
            _image.fillAmount = v;
        }

        /// <summary>
        ///     设置填充范围
        ///     1 如果在准备播放而没播放, 设置范围过后, 则播放该范围
        ///     2 如果正在播放, 会从当前fillAmount直接做渐变
        /// </summary>
        public void SetRange(float min, float max)
        {
            if (!_image) return;
            if (isPlaying)
            {
                // 播放中的逻辑会提前设置背景前景, 保护设置的start和end
                _tween.Stop();
                _tween = null;
                // Starting from the live fill amount keeps the bar from jumping when the range
                // changes mid-play.
                _start = _image.fillAmount;
            }
            else
            {
                _start = min;
            }

            _end = max;
            _tween = GetTweem(_start, _end);
            _tween.Play();
        }

        public void GetRange(out float min, out float max)
        {
            min = _start;
            max = _end;
        }

        

        private void OnComplete(TweenCore t)
        {
            // A completion from a tween that has already been replaced must not clear the newer
            // one.
            if (ReferenceEquals(t, _tween)) _tween = null;
        }


        private void OnDisable()
        {
            _tween = null; // 必须要null
        }
    }
}
