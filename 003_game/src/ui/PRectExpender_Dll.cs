/*
 * Resizes its own rect to follow a target graphic. Whenever the target's layout is marked dirty,
 * the target's preferred width or height plus both margin components becomes this rect's size on
 * the chosen axis. When the target also has a TextAutoSize_Dll, that component's maxWidth caps the
 * width and the target's own width is adjusted too.
 */
namespace game.ui
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary> 跟随元素的大小来变化自己的大小 </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class PRectExpender_Dll : UIBehaviour
    {
        public enum ExpandDir
        {
            Horizontal,
            Vertical
        }

        public Vector2 margin = Vector2.zero;

        public Graphic target;

        public ExpandDir dir = ExpandDir.Vertical;

        private TextAutoSize_Dll _textAutoSize;

        private RectTransform _targetTransform;

        private RectTransform _rect;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (target)
            {
                // The callback lives only while enabled and is removed in OnDisable from whatever
                // target is set then.
                target.RegisterDirtyLayoutCallback(OnTargetDirty);
                _textAutoSize = target.GetComponent<TextAutoSize_Dll>();
                _targetTransform = target.rectTransform;
            }
            else
            {
                _textAutoSize = null;
                _targetTransform = null;
            }

            _rect = GetComponent<RectTransform>();
        }

        private void OnTargetDirty()
        {
            if (!IsActive()) return;

            var current = _rect.sizeDelta;
            var preferWidth = LayoutUtility.GetPreferredWidth(target.rectTransform);
            // This runs for both directions, so the target's width is adjusted even when only
            // height is followed.
            UpdateTargetPreferWidth(preferWidth);
            // margin.x and margin.y are both added along the chosen axis. For example, horizontal
            // with preferred 500, maxWidth 370 and margin (10, 10) gives a width of 390.
            if (dir == ExpandDir.Horizontal)
                current.x = (_textAutoSize ? Mathf.Min(preferWidth, _textAutoSize.maxWidth) : preferWidth) + margin.x + margin.y;
            else
            {
                var preferHeight = GetTargetHeight();
                current.y = preferHeight + margin.x + margin.y;
            }

            _rect.sizeDelta = current;
        }

        private void UpdateTargetPreferWidth(float targetPreferWidth)
        {
            if (_textAutoSize)
            {
                // A target wider than maxWidth is clamped to maxWidth; otherwise it only grows to
                // its preferred width and is never shrunk here.
                if (targetPreferWidth > _textAutoSize.maxWidth)
                {
                    _targetTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _textAutoSize.maxWidth);
                    return;
                }

                if (_targetTransform.sizeDelta.x < targetPreferWidth)
                    _targetTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetPreferWidth);
            }
        }

        private float GetTargetHeight() => LayoutUtility.GetPreferredHeight(target.rectTransform);

        protected override void OnDisable()
        {
            base.OnDisable();
            if (target) target.UnregisterDirtyLayoutCallback(OnTargetDirty);
        }
    }
}
