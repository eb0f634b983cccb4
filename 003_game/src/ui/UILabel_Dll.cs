/*
 * Text label that writes one string and one text style to every TextBase among its children. The
 * Style draw collects those fields and flags TextStyle, and the later steps loop over the
 * collected array. Data redraws write the current text to each field. multiLang, langKey,
 * langContent and Restore work as in UIButtonCore.
 */
using System;
using pure.refactor;
using pure.ui;
using pure.utils.debug;
using pure.utils.task;
using UnityEngine;

namespace game.ui
{
    public abstract class UILabel_Dll : UICore, IValueField<string>
    {
        [SerializeField] private string _langKey = string.Empty;
        [SerializeField] private string _text = "Label";
        [SerializeField] private TextStyle _textStyle = new TextStyle();

        [SerializeField] private bool _multiLang;
        /// <summary>
        /// Filled in DrawStyle; while it is null, the style and text steps do nothing.
        /// </summary>
        [NonSerialized] private TextBase[] _textList;

        public bool multiLang
        {
            get => _multiLang;
            set => _multiLang = value;
        }

        public string langContent => _text;

        public string langKey
        {
            get => _langKey;
            set => _langKey = value;
        }

        public void Restore(string val)
        {
            // Goes through the setter, so Data is flagged only when the text differs.
            text = val;
        }

        public string text
        {
            get => _text;
            set
            {
                if (_text != value)
                {
                    _text = value;
                    Invalidate(InvalidateType.Data);
                }
            }
        }

        public TextStyle textStyle => _textStyle;

        protected override void Start()
        {
            base.Start();
        }

        protected override void Draw()
        {
            if (IsInvalidate(InvalidateType.Style))
            {
                DrawStyle();

                Invalidate(InvalidateType.TextStyle, false);
            }

            if (IsInvalidate(InvalidateType.TextStyle))
            {
                DrawTextStyle();
            }

            if (IsInvalidate(InvalidateType.Data))
            {
                DrawText();
            }
        }

        protected override void DrawStyle()
        {
            base.DrawStyle();
            // Includes this object and, by default, only active children.
            _textList = GetComponentsInChildren<TextBase>();
        }

        private void DrawTextStyle()
        {
            if (_textList != null)
            {
                for (int i = 0, length = _textList.Length; i < length; i++)
                {
                    _textStyle.Validate(_textList[i]);
                }
            }
        }

        private void DrawText()
        {
            if (_textList != null)
            {
                for (int i = 0, length = _textList.Length; i < length; i++)
                {
                    // Every collected field gets the same text.
                    _textList[i].text = text;
                }
            }
        }

        void IValueField<string>.SetValue(string val)
        {
            text = val;
        }

        string IValueField<string>.GetValue()
        {
            return text;
        }
    }
}
