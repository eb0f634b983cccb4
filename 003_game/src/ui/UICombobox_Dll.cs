/*
 * Dropdown control that builds the options of a child PDropDown_Dll from an object array and sizes
 * the popup template to rowCount rows. It applies the caption and item text styles, and raises
 * each selection change again with this object's name and the chosen index. The datas setter flags
 * Data and the rowCount setter flags Size. Draw runs Style, then layout, then data, then text
 * style, and a Style pass flags the other three. Each entry becomes an option through ILabelData
 * and IImageData.
 */
using System;
using pure.ui;
using pure.utils.events;
using pure.utils.task;
using UnityEngine;
using XLua;

namespace game.ui
{
    public abstract class UICombobox_Dll : UICore, IUIChangable<int>
    {
        [SerializeField] private TextStyle _captionText = new TextStyle();
        [SerializeField] private TextStyle _itemText = new TextStyle();

        [SerializeField] private int _rowCount = 3;

        /// <summary>
        /// Not serialized; each entry becomes one dropdown option.
        /// </summary>
        [NonSerialized] private object[] _datas;

        [NonSerialized] private PDropDown_Dll _trigger;

        [NonSerialized] private SimpleEvent<string, int> _event = new SimpleEvent<string, int>();

        public TextStyle captionText => _captionText;

        public TextStyle itemText => _itemText;

        public object[] datas
        {
            get => _datas;
            set
            {
                // Compared by reference, so editing items inside the same array doesn't flag Data.
                if (_datas != value)
                {
                    _datas = value;
                    Invalidate(InvalidateType.Data);
                }
            }
        }

        public int rowCount
        {
            get => _rowCount;
            set
            {
                if (_rowCount != value)
                {
                    _rowCount = value;
                    Invalidate(InvalidateType.Size);
                }
            }
        }


        protected override void Draw()
        {
            if (IsInvalidate(InvalidateType.Style))
            {
                DrawStyle();
                Invalidate(InvalidateType.Size, false);
                Invalidate(InvalidateType.TextStyle, false);
                Invalidate(InvalidateType.Data, false);
            }

            if (IsInvalidate(InvalidateType.Size))
            {
                DrawLayout();
            }

            if (IsInvalidate(InvalidateType.Data))
            {
                DrawData();
            }

            if (IsInvalidate(InvalidateType.TextStyle))
            {
                DrawTextStyle();
            }
        }

        protected override void DrawStyle()
        {
            base.DrawStyle();

            // Replacing the trigger moves the onValueChanged listener from the old one to the new
            // one.
            SetTrigger(GetComponentInChildren<PDropDown_Dll>());
        }

        private void SetTrigger(PDropDown_Dll value)
        {
            if (_trigger)
            {
                _trigger.onValueChanged.RemoveListener(OnValueChanged);
            }

            _trigger = value;
            if (_trigger)
            {
                _trigger.onValueChanged.AddListener(OnValueChanged);
            }
        }


        /// <summary>
        /// Passes the trigger's index through unchanged, so it also indexes datas.
        /// </summary>
        private void OnValueChanged(int val)
        {
            _event.Invoke(name, val);
        }

        private void DrawLayout()
        {
            if (!_trigger)
            {
                return;
            }

            // The offset is the item rect's min minus the content rect's min, plus the item's
            // local position, which gives the space above the first row.
            var content = _trigger.GetContent();
            var item = _trigger.GetItemRect();
            var contentRect = content.rect;
            Rect rect = item.rect;
            Vector2 offset = rect.min - contentRect.min + (Vector2)item.localPosition;
            RectTransform template = _trigger.template;
            // Height is that offset plus rowCount rows. Offset 10, rows 30 high and rowCount 3
            // give 100. Width keeps the current width.
            template.sizeDelta =
                new Vector2(template.sizeDelta.x, (offset.y) + rect.height * _rowCount);
        }

        private void DrawData()
        {
            if (!_trigger)
            {
                return;
            }

            // Null or empty data clears the options and stops there.
            if (_datas == null || _datas.Length == 0)
            {
                if (_trigger)
                {
                    _trigger.options.Clear();
                    return;
                }
            }

            ProvideData data;
            var options = new System.Collections.Generic.List<ProvideData>();
            // One option per entry, in order, so option indices match datas indices.
            for (var i = 0; i < _datas.Length; i++)
            {
                object iData = _datas[i];
                // An entry that implements neither interface still adds a default option, which
                // keeps the indices aligned.
                data = new ProvideData();
                if (iData is ILabelData)
                    data.text = (iData as ILabelData).GetLabel();
                if (iData is IImageData)
                    data.text = (iData as IImageData).GetImage();
                options.Add(data);
            }

            // Replaces the whole option list rather than adding to it.
            _trigger.options = options;
        }


        private void DrawTextStyle()
        {
            if (_trigger)
            {
                _captionText.Validate(_trigger.captionText);
                _itemText.Validate(_trigger.itemText);
            }
        }

        public void RemoveAllListeners()
        {
            _event.RemoveAllListeners();
        }

        public void AddListener(Action<string, int> action)
        {
            _event.AddListener(action);
        }

        public void RemoveListener(Action<string, int> action)
        {
            _event.RemoveListener(action);
        }

        public void AddListener(LuaFunction call)
        {
            _event.AddListener(call.Cast<Action<string, int>>());
        }

        public void RemoveListener(LuaFunction call)
        {
            _event.RemoveListener(call.Cast<Action<string, int>>());
        }

        protected override void OnDestroy()
        {
            // Clears the external listeners before the base teardown.
            RemoveAllListeners();
            base.OnDestroy();
        }
    }
}
