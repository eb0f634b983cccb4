/*
 * Wraps a child InputField and text component so that an empty value shows a localizable hint in a
 * dim color, and the real value appears once the field gains focus. Draw relinks the field on
 * style changes and then pushes either the hint or the value. Edits come back through onEndEdit,
 * which stores the text and schedules another draw. A focus flag shared by LateUpdate,
 * on_input_change and Insert tracks whether the field shows the hint. A caret flag moves the caret
 * to the end on the next non-empty draw.
 */
using pure;
using pure.lang;
using pure.ui;
using pure.utils.task;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
namespace game.ui
{
    public abstract class UITextInput_Dll: UICore, ILangElement, IValueField<string>
    {
        private PText_Dll _text;
        private InputField _field;
        [SerializeField]
        private bool _multiLang = true;

        public bool multiLang
        {
            get { return _multiLang; }
            set
            {
                _multiLang = value;
            }
        }
        

        [SerializeField]
        private string _langKey = string.Empty;

        /// <summary>
        /// A Data redraw is scheduled only when the value actually differs.
        /// </summary>
        public string text
        {
            get
            {
                return _currentText;
            }
            set
            {
                if(_currentText != value)
                {
                    _currentText = value;
                    Invalidate(InvalidateType.Data);
                }
            }
        }

        public string defaultText = string.Empty;

        public int maxChar;
        public InputField.InputType inputType;
        public InputField.CharacterValidation characterValidation;
        public InputField.LineType lineType;


        public InputField.ContentType contentType;

        public Color noneColor = Color.grey;
        public Color normalColor = Color.white;
        string _currentText = string.Empty;

        /// <summary>
        /// The language system reads and restores the hint, not the typed value.
        /// </summary>
        public string langContent
        {
            get
            {
                return this.defaultText;
            }
        }

        public string langKey
        {
            get
            {
                return _langKey;
            }
            set
            {
                _langKey = value;
            }
        }

        public void Restore(string val)
        {
            this.defaultText = val;
            Invalidate(InvalidateType.Data);
        }

        bool _caretDirty;

        bool _isFoucs;
        /// <summary>
        /// Each enable starts in the hint state with a caret move pending.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            _isFoucs = false;
            _caretDirty = true;
        }
        protected override void Draw()
        {
            if (IsInvalidate(InvalidateType.Style))
            {
                DrawStyle();
                Invalidate(InvalidateType.Data, false);
            }
            if(IsInvalidate(InvalidateType.Data))
            {
                draw_data();
            }
        }

        protected void LateUpdate()
        {
            if (!_field) return;
            //清理默认提示文本
            if(!_isFoucs && _field.isFocused)
            {
                _isFoucs = true;
                _field.text = _currentText;
                _field.contentType = this.contentType;
                _text.color = normalColor;
            }
        }

        protected override void DrawStyle()
        {
            base.DrawStyle();
            _text = GetComponentInChildren<PText_Dll>();
            // The InputField is found again on every style draw, and SetInputor detaches the old
            // one.
            this.SetInputor(base.GetComponentInChildren<InputField>());
        }

        /// <summary>
        /// Copies every configured option onto the field, so changes to those public fields take
        /// effect on the next style draw.
        /// </summary>
        private void SetInputor(InputField f)
        {
            if (this._field)
            {
                this._field.onEndEdit.RemoveListener(on_input_change);
            }
            _field = f;
            if(_field)
            {
                _field.onEndEdit.AddListener(on_input_change);
                _field.text = _currentText;
                _field.lineType = lineType;
                _field.inputType = inputType;
                _field.contentType = contentType;
                _field.characterLimit = maxChar;
                _field.characterValidation = characterValidation;
            }
        }

        private void on_input_change(string t)
        {
            _currentText = t;
            // Clearing the focus flag lets LateUpdate swap the hint out again the next time the
            // field gains focus.
            _isFoucs = false;
            Invalidate(InvalidateType.Data);
        }

        private void draw_data()
        {
            // An empty or null value shows defaultText in noneColor. The Standard content type
            // keeps a masked type such as Password from hiding the hint.
            if(string.IsNullOrEmpty(_currentText))
            {
                _text.color = noneColor;
                _field.contentType = InputField.ContentType.Standard;//让默认提示文字显示
                _field.text = defaultText;
            }
            else
            {
                _text.color = normalColor;
                _field.contentType = this.contentType;
                _field.text = _currentText;
                // The caret moves to the end at most once per request, and only when there is
                // text.
                if (_caretDirty)
                {
                    _caretDirty = false;
                    _field.MoveTextEnd(false);
                }
            }
        }

        public void AutoCaret()
        {
            // Ignored while a caret move is already pending.
            if (_caretDirty)
                return;
            _caretDirty = true;
            Invalidate(InvalidateType.Data);
        }
        protected override void OnDisable()
        {
            // Detaches the edit listener; only DrawStyle finds the field again.
            SetInputor(null);
            _isFoucs = false;
            base.OnDisable();
        }

        /// <summary>
        /// Shared by every instance and emptied before and after each use.
        /// </summary>
        private static StringBuilder helpBuilder = new StringBuilder();//helper
        /// <summary>
        /// Splices val into the value and schedules a redraw; a null or empty val is ignored. While
        /// the hint shows, the insert position is the end of the value. Example: value "abc" with
        /// position 1 and val "X" gives "aXbc".
        /// </summary>
        public void Insert(string val)
        {
            if (string.IsNullOrEmpty(val))
                return;
            helpBuilder.Length = 0;
            if (_isFoucs)
                _currentText = _field.text;
            int foucsPos = Mathf.Min(_field.selectionFocusPosition, _field.selectionAnchorPosition);
            int anchorPos = Mathf.Max(_field.selectionFocusPosition, _field.selectionAnchorPosition);

            if(!_isFoucs)//默认文本时候
            {
                foucsPos = anchorPos = _currentText.Length;
            }
            //坐标戳
            var prev = _currentText.Substring(0, foucsPos);
            var next = _currentText.Substring(anchorPos, _currentText.Length - anchorPos) ;
            //强行插入
            if (!string.IsNullOrEmpty(prev))
                helpBuilder.Append(prev);
            helpBuilder.Append(val);
            if (!string.IsNullOrEmpty(next))
                helpBuilder.Append(next);
            _currentText = helpBuilder.ToString();
            Invalidate(InvalidateType.Data);

            helpBuilder.Length = 0;
        }


        /// <summary>
        /// Unlike the text setter, this always schedules a redraw.
        /// </summary>
        void IValueField<string>.SetValue(string val)
        {
            _currentText = val;
            Invalidate(InvalidateType.Data);
        }

        string IValueField<string>.GetValue()
        {
            return _currentText;
        }
    }
}
