/*
 * Base for panes that scroll a content RectTransform inside a child ScrollRect_Dll and expose the
 * scroll as one float value. DrawStyle looks for that ScrollRect, hooks its value-changed event to
 * OnScrollChanged, and sets the anchors of content and viewport. If there is no ScrollRect, it
 * builds a bare Content object pinned to the top-left instead. Each scroll move is kept twice:
 * scrollPosition holds what the ScrollRect reports, and scrollPreset holds the same value with y
 * flipped. SetValue writes only the preset and requests a ScrollPreset invalidation;
 * DrawScrollPreset is the step that pushes a preset back into the ScrollRect.
 */
using pure;
using pure.ui;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

namespace game.ui
{
    public abstract class BaseScrollPane : UICore, IValueField<float>
    {
        [SerializeField]
        private Vector4 _border = Vector4.zero;

        [SerializeField]
        private ScrollViewStyle _scrollSetting = new ScrollViewStyle();

        public enum HorizontalBarPlacement { Top, Bottom }
        public enum VerticalBarPlacement { Left, Right }

        /// <summary>
        /// All three are assigned only in DrawStyle, and OnDisable clears clipRect; when no
        /// ScrollRect is found, viewport is left as it was.
        /// </summary>
        protected RectTransform content { get; private set; }
        protected RectTransform viewport { get; private set; } 
        protected ScrollRect_Dll clipRect { get; private set; }

        public Vector4 border
        {
            get
            {
                return _border;
            }
            set
            {
                if (_border != value)
                {
                    _border = value;
                    Invalidate(pure.utils.task.InvalidateType.Size);
                }
            }
        }

        public ScrollViewStyle scrollSetting
        {
            get
            {
                return _scrollSetting;
            }
        }

        /// <summary>
        /// scrollPreset keeps x and stores y as 1 - y, so a reported position of (0.2, 1) gives a
        /// preset of (0.2, 0).
        /// </summary>
        protected Vector2 scrollPosition { get; private set; }
        protected Vector2 scrollPreset { get; private set; }


        protected override void OnDimensionChange()
        {
            Invalidate(pure.utils.task.InvalidateType.Scroll);
        }

        protected virtual void OnScrollChanged(Vector2 scroll)
        {
            // Only a real change updates both values, so a listener call that carries an unchanged
            // position queues no further Scroll invalidation.
            if (scrollPosition != scroll)
            {
                scrollPosition = scroll;
                scrollPreset = new Vector2(scroll.x, 1 - scroll.y);
                Invalidate(pure.utils.task.InvalidateType.Scroll);
            }
        }

        protected virtual void DrawScrollPreset()
        {
            if (clipRect)
            {
                var pre = scrollPreset;
                // Undo the y flip before assigning, then read the position back from the
                // ScrollRect so scrollPosition matches what it reports after the assignment.
                pre.y = 1 - pre.y;
                clipRect.normalizedPosition = pre;
                this.scrollPosition = clipRect.normalizedPosition;
            }
        }

        /// <summary>
        /// Gives the viewport size placed at the content's local position with x negated; content
        /// at (-120, 40) with a 300x200 viewport yields a rect at (120, 40), size 300x200. Returns
        /// false and Rect.zero when there is no viewport yet.
        /// </summary>
        protected virtual bool CalcViewportRect(out Rect r)
        {
            if (viewport != null)
            {
                r = this.viewport.rect;
                r.position = this.content.localPosition;
                r.x *= -1;
                return true;
            }
            r = Rect.zero;
            return false;
        }

        protected override void DrawStyle()
        {
            if (clipRect)
            {
                // Detach from the previous ScrollRect first, because DrawStyle can run again and
                // would otherwise add the handler a second time.
                clipRect.onValueChanged.RemoveListener(this.OnScrollChanged);
            }
            base.DrawStyle();
            clipRect = GetComponentInChildren<ScrollRect_Dll>();
            if (clipRect)
            {
                content = clipRect.content;
                // Every style pass resets content to anchored position zero, which discards any
                // earlier scroll offset.
                content.anchoredPosition = Vector2.zero;
                // Falls back to the ScrollRect's own RectTransform when no viewport is assigned.
                viewport = clipRect.viewport ?? clipRect.GetComponent<RectTransform>();
                UpdateContentSetting();
                viewport.anchorMin = Vector2.zero;
                viewport.anchorMax = Vector2.one;
                _scrollSetting.Update(clipRect);
                Image img = viewport.GetComponent<Image>();
                if (img)
                {
                    img.raycastTarget = false;
                }
                clipRect.onValueChanged.AddListener(this.OnScrollChanged);
                // Graphics on the ScrollRect object take raycasts only when at least one axis
                // scrolls, so a pane that cannot scroll does not catch input there.
                bool hasRaycast = clipRect.horizontal || clipRect.vertical;
                Graphic[] gs = clipRect.GetComponents<Graphic>();
                foreach (Graphic g in gs)
                {
                    g.raycastTarget = hasRaycast;
                }
            }
            else
            {
                // Without a ScrollRect, a top-left anchored Content child with a placeholder
                // height of 300 is created; clipRect stays null, so DrawScrollPreset does nothing
                // and GetValue returns 0.
                GameObject go = new GameObject("Content");
                go.AddComponent<RectTransform>();
                content = go.GetComponent<RectTransform>();
                content.anchorMin = Vector2.up;
                content.anchorMax = Vector2.up;
                content.pivot = Vector2.up;
                content.sizeDelta = new Vector2(0, 300);
                content.SetParent(this.transform, false);
            }
        }

        /// <summary>
        /// Pins content anchors and pivot to the top-left corner, (0, 1) in anchor space; DrawStyle
        /// calls it before setting the viewport anchors.
        /// </summary>
        protected virtual void UpdateContentSetting()
        { 
            if (content)
            {
                content.anchorMin = Vector2.up;
                content.anchorMax = Vector2.up;
                content.pivot = Vector2.up;
            }
        }

        protected virtual void DrawLayout()
        {
            this.scrollSetting.DrawLayout(clipRect, viewport, this.border);
        }

        /// <summary>
        /// Applies the clamped value to each enabled axis and leaves a disabled axis at 0. With
        /// only vertical scrolling, 1.4 gives a preset of (0, 1), which DrawScrollPreset flips to a
        /// normalized y of 0. Nothing moves until DrawScrollPreset runs.
        /// </summary>
        void IValueField<float>.SetValue(float val)
        {
            val = Mathf.Clamp01(val);
            var pre = Vector2.zero;
            if (_scrollSetting.useHorizontal)
            {
                pre.x = val;
            }
            if (_scrollSetting.useVertical)
            {
                pre.y = val;
            }
            this.scrollPreset = pre;
            this.Invalidate(pure.utils.task.InvalidateType.ScrollPreset);
        }

        /// <summary>
        /// Unhooks and forgets the ScrollRect; DrawScrollPreset and GetValue treat the pane as
        /// having none until DrawStyle finds it again.
        /// </summary>
        protected override void OnDisable()
        {
            if (clipRect)
            {
                clipRect.onValueChanged.RemoveListener(this.OnScrollChanged);
                clipRect = null;
            }
            base.OnDisable();
        }

        float IValueField<float>.GetValue()
        {
            if (clipRect)
            {
                // Horizontal wins when both axes scroll. The vertical value comes back flipped
                // like SetValue, with 0 at the top. The result is 0 when neither axis
                // scrolls or there is no ScrollRect.
                if (clipRect.horizontal)
                {
                    return clipRect.horizontalNormalizedPosition;
                }
                if (clipRect.vertical)
                {
                    return 1 - clipRect.verticalNormalizedPosition;
                }
            }
            return 0;
        }
    }
}
