/*
 * Wraps a child PRichText_Dll with a TextStyle and invalidation-driven drawing. The text setter
 * flags Data, and Draw runs the style, text-format and data stages in that order.
 */
using System;
using pure.ui;
using UnityEngine;

namespace game.ui
{
    public abstract class UIRichText_Dll : UICore
    {
        [SerializeField]
        private string _text = string.Empty;

        public string text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    Invalidate(pure.utils.task.InvalidateType.Data);
                }
            }
        }

        [SerializeField]
        private TextStyle _textStyle = new TextStyle();

        public TextStyle textStyle
        {
            get { return _textStyle; }
        }

        [NonSerialized] private PRichText_Dll _field;

        protected override void Draw()
        {
            // Each earlier stage also invalidates the next, so a style change is followed by
            // reapplying the text style and then the text. A text change alone only copies the
            // string.
            if (IsInvalidate(pure.utils.task.InvalidateType.Style))
            {
                DrawStyle();
                Invalidate(pure.utils.task.InvalidateType.TextStyle, false);
            }

            if (IsInvalidate(pure.utils.task.InvalidateType.TextStyle))
            {
                DrawTextFormat();
                Invalidate(pure.utils.task.InvalidateType.Data, false);
            }

            if (IsInvalidate(pure.utils.task.InvalidateType.Data))
            {
                DrawData();
            }
        }

        protected override void DrawStyle()
        {
            base.DrawStyle();
            // The child field is found only here, so the text-format and data stages depend on a
            // style pass having run first.
            _field = GetComponentInChildren<PRichText_Dll>();
        }

        private void DrawTextFormat()
        {
            _textStyle.Validate(_field);
        }

        private void DrawData()
        {
            _field.text = _text;
        }
    }
}
