/*
 * Scrolls a text element back and forth inside a mask when the text is wider than maskWidth, and
 * puts it back at originalRectTransform's position when it fits. Play is registered as the text's
 * dirty-vertices callback, so it reruns whenever the text mesh changes. The tween in _t is created
 * once and released when the text fits, on disable, or in Awake.
 */
using UnityEngine;
using TweenWrapMode = pure.utils.tween.TweenWrapMode;
using pure.utils.tween;
using pure.utils.tween.@extension;
using pure.ui;
using mono.ui.elements;

namespace dl.ui
{
    public class TextTween : MonoBehaviour,IUIElement
    {
        //需要滚动的文字
        public PText text;
        public TweenWrapMode tweenWrapMode = TweenWrapMode.PingPong;
        public float maskWidth;
        public RectTransform startRectTransform;
        public RectTransform originalRectTransform;
        public EaseType tweenEase = EaseType.Linear;

        private TweenLite<Vector2> _t;
        private int wide;
        
        public void Play()
        {
            if (!text) return;
            var w = text.rectTransform.rect.width;
            var b = w > maskWidth;
            // A running tween is kept as it is, so a width change while scrolling does not
            // recompute the start and end points.
            if (b && _t == null)
            {
                // Example: with text width 300, maskWidth 200 and start x 0, changeWide is 100.
                // The text starts at x 50 and tweens to -50 over a duration of 2, then repeats
                // according to tweenWrapMode.
                var changeWide = w - maskWidth;
                var pos = startRectTransform.anchoredPosition;
                var anchoredPosition = new Vector2(pos.x + changeWide / 2, pos.y);
                text.rectTransform.anchoredPosition = anchoredPosition;
                var endPos = new Vector2(anchoredPosition.x - changeWide, anchoredPosition.y);
                _t = text.rectTransform.TweenMoveTo(endPos).SetDuration(2).SetEaseType(tweenEase)
                    .SetLoopType(tweenWrapMode);
                _t.Play();
            }
            else if (!b && _t != null)
            {
                _t.Release();
                _t = null;
            }

            if (!b)
            {
                BackToOriginalPosition();
            }
        }

        private void Awake()
        {
            if (_t != null)
            {
                _t.Release();
                _t = null;
            }
            text.RegisterDirtyVerticesCallback(Play);
        }

        private void OnDisable()
        {
            if (_t != null)
            {
                _t.Release();
                _t = null;
            }
        }

        private void OnDestroy()
        {
            if (text) text.UnregisterDirtyVerticesCallback(Play);
        }

        private void BackToOriginalPosition()
        {
            if (originalRectTransform != null)
            {
                text.rectTransform.anchoredPosition = originalRectTransform.anchoredPosition;
            }
        }

        string IUIElement.name => name;
        Transform IUIElement.transform => transform;
    }
}
