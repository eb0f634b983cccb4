/*
 * Holds a text string, an optional label image and a text style, and pushes them into a child
 * TextBase during the UICore draw cycle. The text and labelImage setters flag Data invalidation
 * only when the value actually changes. Draw handles Style first, which locates the child
 * TextBase, then TextStyle, then Data. Because the field is only found during a Style pass, text
 * and style reach the screen only after one has run. The same string is read and written through
 * the language and IValueField interfaces.
 */
using UnityEngine;
using pure.ui;
using pure.lang;
using pure.refactor;
using pure.utils.memory;
using pure.utils.task;
using pure.utils.debug;
using XLua;


namespace game.ui {
	public abstract class UIBackground_Dll : UICore, ILangElement, IValueField<string> {
		[EnumFlag] public UIButtonCore.LabelType labelType;

		[Asset(typeof(Sprite), "png")]
		string _labelImage;
		[SerializeField]
		TextStyle _textStyle = new TextStyle();

		[SerializeField]
		bool _multiLang = true;
		[SerializeField]
		string _langKey = string.Empty;

		[SerializeField]
		string _text = "abc";

		TextBase _field;

		#region 


		public string labelImage {
			get {
				return _labelImage;
			}
			set {
				if (_labelImage != value) {
					_labelImage = value;
					base.Invalidate(InvalidateType.Data);
				}
			}
		}

		public bool multiLang {
			get {
				return _multiLang;
			}

			set {
				_multiLang = value;
			}
		}

		[BlackList]
		public string langContent {
			get {
				return _text;
			}
		}

		public string langKey {
			get {
				return _langKey;
			}

			set {
				_langKey = value;
			}
		}

		public void Restore(string val) {
			this.text = val;
		}



		public string text {
			get {
				return _text;
			}
			set {
				if (_text != value) {
					_text = value;
					base.Invalidate(InvalidateType.Data);
				}
			}
		}

		#endregion

		protected override void Draw() {
			// A style pass may replace _field, so TextStyle is flagged to make the style be
			// applied to the newly found field.
			if (base.IsInvalidate(InvalidateType.Style)) {
				DrawStyle();
				base.Invalidate(InvalidateType.TextStyle, false);
			}

			if (base.IsInvalidate(InvalidateType.TextStyle)) {
				draw_textstyle();
			}

			if (base.IsInvalidate(InvalidateType.Data)) {
				draw_data();
			}
		}

		protected override void DrawStyle() {
			base.DrawStyle();

			// _field is looked up only when labelType includes Text; otherwise it keeps any
			// earlier value.
			if ((this.labelType & UIButtonCore.LabelType.Text) != 0) {
				_field = base.GetComponentInChildren<TextBase>();
			}

			
		}


		void draw_data() {
			// Unity's bool check on _field skips the write while no TextBase has been found.
			if (_field) _field.text = _text;
		}

		void draw_textstyle() {
            if (_field)
                _textStyle.Validate(_field);
		}

		void IValueField<string>.SetValue(string val) {
			this.text = val;
		}

		string IValueField<string>.GetValue() {
			return _text;
		}

	}
}
