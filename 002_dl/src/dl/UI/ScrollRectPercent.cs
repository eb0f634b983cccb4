/*
 * Reads and sets a scroll view's position as a 0-to-1 fraction. It uses the horizontal axis when
 * horizontal scrolling is enabled and otherwise the vertical one. Values are clamped before being
 * applied. Without a ScrollRect_Dll the setter does nothing and the getter returns 0.
 */
using UnityEngine;
using pure.ui;
using game.ui;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace dl.UI
{
    /// <summary>
    ///     可以做滚动条提示,是一个播放控件
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(global::mono.ui.elements.ScrollView))]
    public class ScrollRectPercent : UIBehaviour, IValueField<float>
    {
        [SerializeField]
        private ScrollRect_Dll scrollRect;

        private readonly float m_percent = 1f;
        private IUIElement _iuiElementImplementation;


        protected override void OnEnable()
        {
            // Fetched again on each enable, replacing the serialized reference.
            scrollRect = GetComponent<ScrollRect_Dll>();
        }

        /// <summary>
        ///     设置比例
        /// </summary>
        public void SetValue(float val)
        {
            if (!scrollRect) return;
            // For example, 1.4 becomes 1 and -0.2 becomes 0.
            val = Mathf.Clamp01(val);
            if (scrollRect.horizontal)
                scrollRect.horizontalNormalizedPosition = val;
            else if (scrollRect.vertical) scrollRect.verticalNormalizedPosition = val;
        }

        /// <summary>
        ///     获取比值
        /// </summary>
        /// <returns></returns>
        float IValueField<float>.GetValue()
        {
            // Reachable only through IValueField<float>. It returns 0 when neither axis is
            // enabled.
            if (scrollRect)
            {
                if (scrollRect.horizontal)
                    return scrollRect.horizontalNormalizedPosition;
                if (scrollRect.vertical) return scrollRect.verticalNormalizedPosition;
            }

            return 0;
        }
    }
}
