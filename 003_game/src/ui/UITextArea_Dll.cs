/*
 * A scroll pane that shows one text string. Setting text marks Data invalid. Draw then finds the
 * TextBase child during the style pass, applies the text style, writes the text and sizes the
 * content to its preferred height, and finally lays out the pane. The text can also be set through
 * Restore or IValueField, and langContent returns it as stored.
 */
using pure.lang;
using pure.refactor;
using pure.ui;
using pure.utils;
using pure.utils.task;
using UnityEngine;
using UnityEngine.UI;

namespace game.ui
{
    public abstract class UITextArea_Dll : 
        BaseScrollPane,
        ILangElement,
        IValueField<string>
    {

        [SerializeField]
        private bool _multilang;
        [SerializeField]
        private string _langKey = string.Empty;
        
        public bool multiLang {
            get { return _multilang; }
            set { _multilang = value; }
        }

        public string langKey {
            get { return _langKey; }
            set { _langKey = value; }
        }

        public void Restore(string val)
        {
            text = val;
        }

        public string langContent {
            get { return _text; }
        }
        
        [SerializeField]
        private string _text = "text";

        public string text {
            get { return _text; }
            set {
                if (_text != value) {
                    _text = value;
                    Invalidate(InvalidateType.Data);
                }
            }
        }

        [SerializeField]
        private TextStyle _textStyle = new TextStyle();

        public TextStyle textStyle {
            get { return _textStyle; }
        }

        /// <summary>
        /// The content height stays 100 until the first data draw measures the text.
        /// </summary>
        private float _contentHeight = 100;
        private TextBase _textfield;

        protected override void Draw()
        {
            // A style change marks data, text style and size, because a new TextBase child may
            // have been found.
            if (IsInvalidate(InvalidateType.Style)) {
                DrawStyle();
                Invalidate(InvalidateType.Data, false);
                Invalidate(InvalidateType.TextStyle, false);
                Invalidate(InvalidateType.Size, false);
            }

            if (IsInvalidate(InvalidateType.TextStyle)) {
                draw_textstyle();
                Invalidate(InvalidateType.Data, false);
            }

            if (IsInvalidate(InvalidateType.Data)) {
                DrawData();
                Invalidate(InvalidateType.Scroll, false);
            }

            if (IsInvalidate(InvalidateType.Size)) {
                DrawLayout();
                Invalidate(InvalidateType.Scroll, false);
            }
        }

        private void DrawData()
        {
            // The TextBase child is found only during the style pass. Text set before that pass is
            // shown once the pass finds the child.
            if (_textfield) {
                _textfield.text = _text;
                // The content height follows the text's preferred height, so longer text gives a
                // taller scrollable area.
                _contentHeight = _textfield.preferredHeight;
                Vector2 sz = content.sizeDelta;
                sz.y = _contentHeight;
                content.sizeDelta = sz;
            }
        }

        protected override void UpdateContentSetting()
        {
            if (content) {
                // Fits the content to the parent's width and anchors it to the top edge, so only
                // its height, set by DrawData, changes.
                content.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 0, 0);
                content.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
                content.anchorMin = Vector2.up;
                content.anchorMax = Vector2.one;
            }
        }

        protected override void DrawStyle()
        {
            base.DrawStyle();
            _textfield = GetComponentInChildren<TextBase>();
        }

        private void draw_textstyle()
        {
            if (_textfield) {
                _textStyle.Validate(_textfield);
            }
        }

        #region implement interface IValueField<T>

        void IValueField<string>.SetValue(string val)
        {
            text = val;
        }

        string IValueField<string>.GetValue()
        {
            return _text;
        }

        #endregion
    }
}
