/*
 * Base for button-like controls whose label is text, an image or both, as chosen by the labelType
 * flags. The text and labelImage setters flag Data, and Draw runs Style, then TextStyle, then
 * Data. In the TextStyle step, draw_textstyle fetches the text field and image again through
 * virtual getters, enables the ones the flags select and drops the others. The string value field
 * writes to labelImage when the Image flag is set and to text otherwise. multiLang, langKey,
 * langContent and Restore belong to ILangElement.
 */
using System;
using pure.refactor;
using pure.ui;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;

namespace game.ui
{
    public abstract class UIButtonCore : UICore, pure.lang.ILangElement, IValueField<string>
    {
        /// <summary>
        /// The values combine: Text | Image is 3 and shows both labels.
        /// </summary>
        [Flags]
        public enum LabelType
        {
            Text = 1,
            Image = 2
        }

        [EnumFlag] public LabelType labelType = LabelType.Text;

        /// <summary>
        /// Plain fields with no invalidation; switching languages goes through langContent and
        /// Restore.
        /// </summary>
        [SerializeField] private bool _multiLang;
        [SerializeField] private string _langKey = string.Empty;

        [SerializeField] [LangImage] private string _labelImage = string.Empty;

        [SerializeField] private string _text = "Label";
        [SerializeField] private TextStyle _textStyle = new TextStyle();

        private TextBase _field;
        private LangImage_Dll _image;

        public bool multiLang
        {
            get => _multiLang;
            set => _multiLang = value;
        }

        /// <summary>
        /// The content handed to the language system is the current text.
        /// </summary>
        public string langContent => _text;

        public string langKey
        {
            get => _langKey;
            set => _langKey = value;
        }

        public string labelImage
        {
            get => _labelImage;
            set
            {
                if (_labelImage != value)
                {
                    _labelImage = value;
                    Invalidate(InvalidateType.Data);
                }
            }
        }

        /// <summary>
        /// Restore goes through the text setter, so it flags Data only when the text differs.
        /// </summary>
        public void Restore(string val)
        {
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

        protected override void Draw()
        {
            if (IsInvalidate(InvalidateType.Style))
            {
                DrawStyle();

                // After a Style pass, TextStyle is flagged so the field and image are fetched
                // again from the new hierarchy.
                Invalidate(InvalidateType.TextStyle, false);
            }

            if (IsInvalidate(InvalidateType.TextStyle))
            {
                draw_textstyle();
            }

            if (IsInvalidate(InvalidateType.Data))
            {
                draw_text();
            }
        }

        /// <summary>
        /// Subclasses override this to take the field from their own control instead of searching
        /// children.
        /// </summary>
        protected virtual TextBase GetTextField()
        {
            return GetComponentInChildren<TextBase>();
        }

        protected virtual LangImage_Dll GetLangImage()
        {
            return GetComponentInChildren<LangImage_Dll>();
        }

        private void draw_textstyle()
        {
            _field = GetTextField();
            _image = GetLangImage();
            if ((labelType & LabelType.Text) != 0)
            {
                if (_field)
                {
                    _field.enabled = true;
                    _textStyle.Validate(_field);
                }
            }
            else
            {
                if (_field)
                {
                    _field.enabled = false;
                    // With Text unset, the field is disabled and its reference is dropped.
                    _field = null;
                }
            }

            if ((labelType & LabelType.Image) != 0)
            {
                if (_image)
                {
                    _image.enabled = true;
                }
            }
            else
            {
                if (_image)
                {
                    // With Image unset, a Static-source image stays visible and any other source
                    // is hidden.
                    _image.enabled = _image.source == LangImage_Dll.Source.Static;
                    _image = null;
                }
            }
        }

        private void draw_text()
        {
            // Each label is written only when its flag is set: labelType 2 writes only the icon.
            if ((labelType & LabelType.Text) != 0)
            {
                if (_field)
                {
                    _field.text = text;
                }
                else
                {
                    // Logs the full path and the prefab when the Text flag is set but no field was
                    // found.
                    GlobalLogger.Error($"{transform.GetFullPath(null)}. prefab {prefab} has no Text");
                }
            }

            if ((labelType & LabelType.Image) != 0)
            {
                if (_image)
                {
                    _image.icon = _labelImage;
                }
                else
                {
                    GlobalLogger.Error($"{transform.GetFullPath(null)}. prefab {prefab} has no image");
                }
            }
        }

        void IValueField<string>.SetValue(string val)
        {
            // With both flags set (3), the value goes to the image and the text stays as it is.
            if ((labelType & LabelType.Image) != 0)
            {
                labelImage = val;
            }
            else
            {
                text = val;
            }
        }

        string IValueField<string>.GetValue()
        {
            if ((labelType & LabelType.Image) != 0)
            {
                return _labelImage;
            }
            else
            {
                return _text;
            }
        }
    }
}
