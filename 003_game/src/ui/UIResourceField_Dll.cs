/*
 * Resource display made of an icon and a text field, whose sprite and color come from the
 * CurrencyTheme entry for resourceType. value turns into invariant-culture text, and text can also
 * be set directly; whichever was written last is shown. Setters flag Render for the resource type
 * and colors, or Data for the value and text. Draw runs Style, Render, TextStyle and Data in that
 * order, and both the Style and Render steps flag Data. The interfaces expose the value as float,
 * text as string, color as Color and resourceType as int.
 */
using System;
using System.Globalization;
using System.Linq;
using pure.database;
using pure.refactor;
using pure.ui;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;
using UnityEngine.UI;

namespace game.ui
{
    public abstract class UIResourceField_Dll : UICore,
        IValueField<float>,
        IValueField<string>,
        IValueField<Color>,
        IValueField<int>
    {
        [SerializeField] private int _resourceType;
        public ColorPlatter colorPlatter;
        [SerializeField] private TextStyle _textStyle = new TextStyle();
        /// <summary>
        /// Starts as "0", which matches the initial _value of 0.
        /// </summary>
        [NonSerialized] private string _text = "0";

        [NonSerialized] private TextBase _textField;

        [NonSerialized] private Image _icon;
        [SerializeField] private Color _color;
        [SerializeField] private bool _useResourceColor;


        /// <summary>
        /// Not serialized; it is shown only through _text.
        /// </summary>
        [NonSerialized] private float _value;

        public int resourceType
        {
            get => _resourceType;
            set
            {
                if (_resourceType != value)
                {
                    _resourceType = value;
                    Invalidate(InvalidateType.Render);
                }
            }
        }

        public TextStyle textStyle => _textStyle;

        public float value
        {
            get => _value;
            set
            {
                if (!_value.Equals(value))
                {
                    _value = value;
                    // Example: 1234.5 becomes "1234.5" whatever the locale, with no digit
                    // grouping.
                    _text = _value.ToString(CultureInfo.InvariantCulture);
                    Invalidate(InvalidateType.Data);
                }
            }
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

        public Color color
        {
            get => _color;
            set
            {
                if (_color != value)
                {
                    _color = value;
                    // While useResourceColor is on, the color is stored but not redrawn; it shows
                    // once that flag is turned off.
                    if (!_useResourceColor)
                    {
                        Invalidate(InvalidateType.Render);
                    }
                }
            }
        }

        public bool useResourceColor
        {
            get => _useResourceColor;
            set
            {
                if (_useResourceColor != value)
                {
                    _useResourceColor = value;
                    Invalidate(InvalidateType.Render);
                }
            }
        }

        protected override void Awake()
        {
            // The palette is initialised with this component before base.Awake runs.
            if (colorPlatter != null)
            {
                colorPlatter.Init(this);
            }

            base.Awake();
        }

        protected override void Draw()
        {
            if (IsInvalidate(InvalidateType.Style))
            {
                DrawStyle();
                Invalidate(InvalidateType.Data, false);
                Invalidate(InvalidateType.Render, false);
            }

            if (IsInvalidate(InvalidateType.Render))
            {
                draw_renderer_style();
                Invalidate(InvalidateType.Data, false);
            }

            if (IsInvalidate(InvalidateType.TextStyle))
            {
                DrawTextStyle();
            }

            if (IsInvalidate(InvalidateType.Data))
            {
                draw_data();
            }
        }

        protected override void DrawStyle()
        {
            base.DrawStyle();
            // Reset first, so a stale icon isn't kept when no suitable image is found.
            _icon = null;
            using (var recycle = new RecycleListVO<PImage_Dll>())
            {
                var images = recycle.list;
                GetComponentsInChildren(images);
                // One image is used as the icon. With several, the last one named "icon" wins, and
                // if none has that name the icon stays null.
                if (images.Count == 1)
                {
                    _icon = images[0];
                }
                else if (images.Count > 1)
                {
                    foreach (var ic in images.Where(ic => ic.name == "icon"))
                    {
                        _icon = ic;
                    }
                }

                // Takes the first TextBase found, with this object included.
                _textField = GetComponentInChildren<TextBase>();
            }
        }

        private void draw_renderer_style()
        {
            CurrencyTheme theme;
            // For an unknown resourceType nothing changes, so the previous sprite and color stay.
            if (CurrencyTheme.TryGet(_resourceType, out theme))
            {
                if (_icon)
                {
                    _icon.sprite = theme.sprite;
                }

                if (_textField)
                {
                    // With useResourceColor on, the theme's color is used; otherwise the stored
                    // _color is.
                    _textField.color = _useResourceColor ? theme.color : _color;
                }
            }
        }

        private void draw_data()
        {
            // This step depends on _textField having been found by an earlier Style draw.
            _textField.text = _text;
        }

        private void DrawTextStyle()
        {
            _textStyle.Validate(_textField);
        }

        void IValueField<float>.SetValue(float val)
        {
            value = val;
        }

        /// <summary>
        /// This public method is the IValueField&lt;Color&gt; setter and goes through color, so it
        /// follows the same invalidation rules.
        /// </summary>
        public void SetValue(Color val)
        {
            color = val;
        }

        void IValueField<int>.SetValue(int val)
        {
            resourceType = val;
        }

        int IValueField<int>.GetValue()
        {
            return resourceType;
        }

        /// <summary>
        /// This returns the stored color even when the theme color is the one shown.
        /// </summary>
        public Color GetValue()
        {
            return _color;
        }

        float IValueField<float>.GetValue()
        {
            // After a direct text assignment, this can differ from what is displayed.
            return _value;
        }

        void IValueField<string>.SetValue(string val)
        {
            text = val;
        }

        string IValueField<string>.GetValue()
        {
            return _text;
        }
    }
}
