/*
 * Builds one tab for each entry of a label array by instantiating the shared prefab under this
 * transform. During Draw it then fills in text or icons, red dots, the selected state and
 * positions. A style invalidation rebuilds the tab objects and cascades into text style, data,
 * selection and layout, so one redraw refreshes everything in dependency order. Tab i is always
 * child i and bit i of the visibility mask, which is why layout does nothing until the children
 * exist. Clicking a tab updates the selection and raises a string event carrying this object's
 * name. The label texts also round-trip as one comma-joined string for the language system.
 */
using game.manager;
using game.mono;
using pure;
using pure.assetdb;
using pure.lang;
using pure.refactor;
using pure.ui;
using pure.utils.events;
using pure.utils.memory;
using pure.utils.task;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using XLua;

namespace game.ui
{
    public abstract class UITabNavigagor_Dll: UICore, ILangElement, ISelectableContainer, IValueField<int>, IValueField<string>
    {
        /// <summary>
        /// Applied to every tab's targetText by draw_textstyle whenever Text is invalidated.
        /// </summary>
        [SerializeField]
        private TextStyle _textStyle = new TextStyle();

        public TextStyle textStyle
        {
            get
            {
                return _textStyle;
            }
            
        }

        [SerializeField]
        private int _selected;

        /// <summary>
        /// Setting the index only redraws the toggle states, and unlike a click in on_trigger it
        /// raises no change event. There is no range check, so an index with no matching tab leaves
        /// every tab off.
        /// </summary>
        public int selectedIndex
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    Invalidate(InvalidateType.Color);
                }
            }
        }

        [SerializeField]
        private float _interval;

        /// <summary>
        /// Gap between neighbouring tabs along the main axis, used by update_child in both size
        /// modes.
        /// </summary>
        public float interval
        {
            get { return _interval; }
            set
            {
                if (!_interval.Equals(value))
                {
                    _interval = value;
                    Invalidate(InvalidateType.Size);
                }
            }
        }

        [SerializeField]
        private TabAlignment _align;

        public TabAlignment alignment
        {
            get
            {
                return _align;
            }
            set
            {
                if (_align != value)
                {
                    _align = value;
                    Invalidate(InvalidateType.Size);
                }
            }
        }

        [SerializeField]
        private MarginH _marginH;

        /// <summary>
        /// Chooses whether update_margin insets from the Top or the Bottom edge when the cross axis
        /// is vertical, that is, in horizontal alignment.
        /// </summary>
        public MarginH marginH
        {
            get { return _marginH; }
            set
            {
                if (_marginH != value)
                {
                    _marginH = value;
                    Invalidate(InvalidateType.Size);
                }
            }
        }

        [SerializeField]
        private MarginV _marginV;

        /// <summary>
        /// Unlike most layout properties this setter does not invalidate, so a new value only shows
        /// after the next layout pass.
        /// </summary>
        public MarginV marginV
        {
            get
            {
                return _marginV;
            }
            set
            {
                _marginV = value;
            }
        }
        /// <summary>
        /// When true, hidden tabs leave no gap: update_child counts only visible tabs and does not
        /// advance the offset past hidden ones. Its setter does not invalidate either.
        /// </summary>
        [SerializeField]
        private bool _snap;

        public bool snap
        {
            get
            {
                return _snap;
            }
            set
            {
                _snap = value;
            }
        }
        /// <summary>
        /// Average splits the available length among all labels, while FixSize gives each tab
        /// tabSize and resizes view to fit the counted tabs.
        /// </summary>
        public TabSizeMode sizeMode;

        /// <summary>
        /// Resized in FixSize mode, and filled with this object's RectTransform when unset.
        /// </summary>
        public RectTransform view;

        public float tabSize = 30;

        /// <summary>
        /// Inset on the cross axis for every tab except the selected one, so the selected tab
        /// stands out by this many units.
        /// </summary>
        [SerializeField]
        private float _unselectMargin;

        public float unselectMargin
        {
            get
            {
                return _unselectMargin;
            }
            set
            {
                if (!_unselectMargin.Equals(value))
                {
                    _unselectMargin = value;
                    Invalidate(InvalidateType.Size);
                }
            }
        }

        /// <summary>
        /// Records which RectTransform properties this component drives; it is cleared only in
        /// SetLayoutHorizontal.
        /// </summary>
        private DrivenRectTransformTracker _tracker;

        [SerializeField]
        private bool _multiLang = true;
        public bool multiLang
        {
            get
            {
                return _multiLang;
            }
            set
            {
                _multiLang = value;
            }
        }
        [SerializeField]
        private string _langKey = string.Empty;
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

        /// <summary>
        /// Writes comma-separated texts back into the String labels by position, leaving Image
        /// labels alone and ignoring surplus entries. A null or empty value yields an array of
        /// nulls, which clears every string label's text. Example: "Bag,,Shop" on three String
        /// labels gives "Bag", "" and "Shop". No redraw is scheduled here, so the tabs show the new
        /// text on the next Data redraw.
        /// </summary>
        public void Restore(string val)
        {
            var strs = string.IsNullOrEmpty(val) ? new string[this._labels.Length] : val.Split(',');
            var length = strs.Length < this._labels.Length ? strs.Length : this._labels.Length;
            for (int i = 0; i < length; i++)
            {
                if (_labels[i].type == LabelType.String)
                    _labels[i].text = strs[i]; 
            }
        }

        /// <summary>
        /// Joins the label texts with commas and uses an empty entry for each Image label so
        /// positions still line up with Restore. Labels String "Bag", Image, String "Shop" give
        /// "Bag,,Shop".
        /// </summary>
        public string langContent
        {
            get
            {
                var strs = new string[this._labels.Length];
                for (int i = 0; i < strs.Length; i++)
                {
                    if (this._labels[i].type == LabelType.String)
                    {
                        strs[i] = _labels[i].text;
                    }
                    else
                    {
                        strs[i] = string.Empty;
                    }     
                }
                return string.Join(",", strs);
            }
        }

        /// <summary>
        /// Defaults to three placeholder text tabs; the array length fixes how many tabs DrawStyle
        /// creates.
        /// </summary>
        [SerializeField]
        private Label[] _labels = new[] { new Label() { type = LabelType.String, text = "Tab_0" }, new Label() { type = LabelType.String, text = "Tab_1" }, new Label() { type = LabelType.String, text = "Tab_2" } };



        /// <summary>
        /// Bit i shows tab i, and -1 sets every bit so all tabs start visible. Example: 5 (binary
        /// 101) shows tabs 0 and 2 and hides tab 1.
        /// </summary>
        [SerializeField]
        int _visibleMask = -1;

        public int visibleMask
        {
            get { return _visibleMask; }
            set
            {
                if (_visibleMask != value)
                {
                    _visibleMask = value;
                    Invalidate(InvalidateType.Data);
                }
            }
        }

        private SimpleEvent<string> _changeListener = new SimpleEvent<string>();

        #region draw

        protected override void Draw()
        {
            // Without a prefab nothing can be built, so drawing stops after logging the object's
            // path.
            if (!prefab)
            {
                Debug.LogError(string.Format("{0} . prefab lost", transform.GetFullPath()));
                return;
            }
            // A style rebuild creates new tab objects, so the other four flags are raised too and
            // the blocks below fill in those tabs during this same pass.
            if (IsInvalidate(InvalidateType.Style))
            {
                Invalidate(InvalidateType.Size, false);
                Invalidate(InvalidateType.TextStyle, false);
                Invalidate(InvalidateType.Data, false);
                Invalidate(InvalidateType.Color, false);
                DrawStyle();
            }
            if (IsInvalidate(InvalidateType.TextStyle))
            {
                draw_textstyle();
            }
            if (IsInvalidate(InvalidateType.Data))
            {
                draw_data();
                // Changing visibility or content alters what layout must place, so layout is
                // flagged again.
                Invalidate(InvalidateType.Size, false);
            }
            if (IsInvalidate(InvalidateType.Color))
            {
                draw_selection();
                // The selection decides which tab escapes the unselected margin in update_margin,
                // hence the layout flag.
                Invalidate(InvalidateType.Size, false);
            }
            if (IsInvalidate(InvalidateType.Size))
            {
                draw_layout();
            }
        }

        private void draw_layout()
        {
            // Horizontal places tabs along x and applies margins on y, and Vertical does the
            // reverse; any other value throws.
            switch (_align)
            {
                case TabAlignment.Horizontal:
                    update_child(0);
                    update_margin(1);
                    break;
                case TabAlignment.Vertical:
                    update_child(1);
                    update_margin(0);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void DrawStyle()
        {

            // Old children and their click listeners go first, so a rebuild never leaves stale
            // tabs wired to on_trigger.
            ClearChildren();
            remove_toggle_listeners();
            _elements = new PTab_Dll[_labels.Length];
            for (int i = 0; i < _labels.Length; i++)
            {
                var go = UIUtiltiy.Instantiate(prefab, rectTransform, false);
                var temp = go.transform as RectTransform;
                if (temp != null)
                {
                    // Top-left anchors and a zero pivot give a known starting frame before layout
                    // drives position and size.
                    temp.anchorMin = Vector2.up;
                    temp.anchorMax = Vector2.up;
                    temp.anchoredPosition = Vector3.zero;
                    temp.pivot = Vector2.zero;
                }

                // The prefab must carry a PTab_Dll somewhere in its hierarchy. Its index ties it
                // back to its label and its child slot.
                PTab_Dll button = go.GetComponentInChildren<PTab_Dll>();

                _elements[i] = button;
                button.ForseDisabled();
                button.index = i;
                button.changeHandler.AddListener(on_trigger);
            }
        }

        /// <summary>
        /// Clicking the current tab does nothing. Otherwise the field is set directly, the toggles
        /// are scheduled to redraw, and listeners receive this object's name rather than the index.
        /// </summary>
        private void on_trigger(PTab_Dll button)
        {
            if (_selected != button.index)
            {

                _selected = button.index;
                Invalidate(InvalidateType.Color);
                _changeListener.Invoke(name);
            }
        }

        #region instance

        PTab_Dll[] _elements;

        /// <summary>
        /// Exactly one tab is turned on, or none if the selected index matches no tab.
        /// </summary>
        private void draw_selection()
        {
            for (int i = 0, max = _elements.Length; i < max; i++)
            {
                var element = _elements[i];
                element.isOn = i == _selected;
            }
        }

        /// <summary>
        /// Nulling the array makes GetUI return null and lets DrawStyle allocate a fresh one.
        /// </summary>
        private void remove_toggle_listeners()
        {
            if (_elements == null) return;
            for (int i = 0; i < _elements.Length; i++)
            {
                if (_elements[i])
                    _elements[i].changeHandler.RemoveAllListeners();
            }

            _elements = null;
        }

        /// <summary>
        /// Hidden tabs are deactivated without their content being touched. Visible tabs show
        /// either text or icon, never both, plus the red dot when their label asks for it. A tab
        /// whose text or icon target is missing for its label type keeps whatever the prefab had.
        /// </summary>
        private void draw_data()
        {
            for (int i = 0; i < _elements.Length; i++)
            {
                var element = _elements[i];
                var label = _labels[i];

                if (element)
                {
                    // Only 32 tabs map to distinct bits, because C# masks an int shift count to
                    // five bits.
                    var visible = (_visibleMask & (1 << i)) != 0;
                    if (visible)
                    {
                        if (label.type == LabelType.String && element.targetText)
                        {
                            element.targetText.text = label.text;
                            set_active(element.img, false);
                            set_active(element.targetText, true);
                        }
                        else if (label.type == LabelType.Image && element.img)
                        {
                            element.img.icon = label.icon;
                            set_active(element.img, true);
                            set_active(element.targetText, false);
                        }

                        if (element.redpoint)
                        {
                            set_active(element.redpoint, label.redpoint);
                        }

                    }

                    set_active(element, visible);
                }

            }
        }

        /// <summary>
        /// Accepts a Component or a GameObject; anything else, or a destroyed object, is ignored.
        /// </summary>
        private static void set_active(object c, bool val)
        {
            GameObject go = null;
            if (c is Component)
            {
                go = (c as Component).gameObject;
            }
            else if (c is GameObject)
            {
                go = c as GameObject;
            }
            if (!go) return;
            GameObjectUtils.SetActive(go, val);
        }

        /// <summary>
        /// Content of one tab: the text for String tabs, the icon for Image tabs, and whether its
        /// red dot shows.
        /// </summary>
        [Serializable]
        public class Label
        {
            public LabelType type;

            public string text = string.Empty;


            [LangImage]
            public string icon = string.Empty;

            public bool redpoint = true;
        }

        public enum LabelType
        {
            String,

            Image
        }


        #endregion


        private void draw_textstyle()
        {
            // Does nothing before DrawStyle has created the tabs.
            if (_elements != null)
            {
                for (int i = 0; i < _elements.Length; i++)
                {
                    if (_elements[i] && _elements[i].targetText)
                    {
                        _textStyle.Validate(_elements[i].targetText);
                    }
                }
            }

        }

        #endregion

        #region Listener
        public void AddListener(Action<string> action)
        {
            this._changeListener.AddListener(action);
        }

        public void RemoveListener(Action<string> action)
        {
            this._changeListener.RemoveListener(action);
        }

        /// <summary>
        /// Lua callbacks are cast to Action&lt;string&gt; and stored in the same event as C#
        /// listeners.
        /// </summary>
        public void AddListener(LuaFunction call)
        {
            this._changeListener.AddListener(call.Cast<Action<string>>());
        }

        public void RemoveListener(LuaFunction call)
        {
            this._changeListener.RemoveListener(call.Cast<Action<string>>());
        }

        public void RemoveAllListeners()
        {
            this._changeListener.RemoveAllListeners();
        }
        #endregion



        protected override void ClearChildren()
        {
            // Per-tab listeners are detached before the base removes the children.
            remove_toggle_listeners();
            base.ClearChildren();
        }

        #region 


        public int length
        {
            get { return _labels.Length; }
        }

        protected override void OnDestroy()
        {
            // Drops outside listeners and the per-tab handlers before the base teardown.
            this.RemoveAllListeners();
            remove_toggle_listeners();
            base.OnDestroy();
        }

        /// <summary>
        /// Goes through selectedIndex, so the toggles redraw but no change event fires.
        /// </summary>
        public void SetValue(int val)
        {
            selectedIndex = val;
        }


        int IValueField<int>.GetValue()
        {
            return _selected;
        }



        /// <summary>
        /// Takes the same comma-joined label string as Restore.
        /// </summary>
        public void SetValue(string val)
        {
            Restore(val);
        }


        string IValueField<string>.GetValue()
        {
            return this.langContent;
        }

        #endregion

        /// <summary>
        /// Returns null before the tabs are built, or for an index outside them.
        /// </summary>
        public PTab_Dll GetUI(int idx)
        {
            if (_elements == null)
                return null;
            if (idx >= 0 && idx < _elements.Length)
            {
                return _elements[idx];
            }
            return null;
        }


        /// <summary>
        /// Out-of-range indexes are ignored. A real change edits the shared Label object and
        /// schedules a Data redraw.
        /// </summary>
        public void SetRedpoint(int index, bool vis)
        {
            if (index < 0 || index >= _labels.Length)
                return;
            var label = _labels[index];
            if (label.redpoint != vis)
            {
                label.redpoint = vis;
                Invalidate(InvalidateType.Data);
            }
        }
        #region layout

        public enum TabAlignment
        {
            Horizontal,
            Vertical
        }

        public enum MarginH
        {
            Top,
            Bottom
        }
        public enum MarginV
        {
            Left,
            Right
        }

        public enum TabSizeMode
        {
            Average,

            FixSize
        }
        /// <summary>
        /// Clears the tracker before re-adding drives, so it must run before SetLayoutVertical in a
        /// pass or the vertical drives would be dropped.
        /// </summary>
        public void SetLayoutHorizontal()
        {
            _tracker.Clear();
            if (_align == TabAlignment.Horizontal)
                update_child(0);
            else
                update_margin(0);
        }

        public void SetLayoutVertical()
        {
            if (_align == TabAlignment.Vertical)
                update_child(1);
            else
                update_margin(1);
        }

        /// <summary>
        /// Lays tabs end to end along the axis, from the left edge for x or the top edge for y.
        /// Nothing happens until every label has a child. Example in Average mode: width 300, three
        /// labels and interval 15 give (300 - 30) / 3 = 90 per tab, at offsets 0, 105 and 210.
        /// </summary>
        private void update_child(int axis)
        {
            if (_labels.Length > this.rectTransform.childCount)
                return;
            RectTransform.Edge xn = axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top;
            int visibleNum = 0;
            // Without snap every label counts, visible or not; with snap only children whose mask
            // bit is set are counted.
            if (!_snap)
                visibleNum = _labels.Length;
            else
            {
                for (int i = 0; i < _labels.Length; i++)
                {
                    if (rectTransform.GetChild(i) is RectTransform && ((_visibleMask & (1 << i)) != 0))
                        visibleNum++;
                }
            }

            var rect = rectTransform.rect;
            var size = rect.size;
            float tabSize = size[axis];
            // In FixSize each tab is tabSize long and view is driven to fit the counted tabs. For
            // example, tabSize 30, three tabs and interval 5 give 3 * 30 + 2 * 5 = 100.
            if (sizeMode == TabSizeMode.FixSize)
            {
                if (!view)
                    view = this.GetComponent<RectTransform>();
                tabSize = this.tabSize * visibleNum + (visibleNum - 1) * _interval;
                rect = view.rect;
                var tempSize = rect.size;
                tempSize[axis] = tabSize;
                rect.size = tempSize;
                view.SetSizeWithCurrentAnchors(axis == 0 ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, tabSize);
                var drivenSet = axis == 0
                        ? DrivenTransformProperties.SizeDeltaX
                        : DrivenTransformProperties.SizeDeltaY;
                _tracker.Add(this, view, drivenSet);
                tabSize = this.tabSize;
            }
            else
            {
                // Average divides by the full label count even when snap skips hidden tabs.
                int labelCount = _labels.Length;
                tabSize = (tabSize - _interval * (labelCount - 1)) / labelCount;
            }

            var drivenInset = axis == 0
                    ? DrivenTransformProperties.AnchoredPositionX | DrivenTransformProperties.SizeDeltaX
                    : DrivenTransformProperties.AnchoredPositionY | DrivenTransformProperties.SizeDeltaY;
            float offset = 0;

            // Without snap, a hidden tab still reserves its slot; with snap it is skipped and the
            // next visible tab moves up.
            for (int i = 0; i < _labels.Length; i++)
            {
                RectTransform tab = rectTransform.GetChild(i) as RectTransform;
                if (tab && tab != null && (_visibleMask & (1 << i)) != 0)
                {
                    tab.SetInsetAndSizeFromParentEdge(xn, offset, tabSize);
                    _tracker.Add(this, tab, drivenInset);
                }
                else if (_snap)
                {
                    continue;
                }
                offset += tabSize + _interval;
            }
        }

        /// <summary>
        /// Stretches every tab across the cross axis and insets all but the selected one by
        /// unselectMargin from the chosen edge. Example: height 40 and unselectMargin 6 give the
        /// selected tab 40 at inset 0 and the others 34 at inset 6.
        /// </summary>
        private void update_margin(int axis)
        {
            if (_labels.Length > this.rectTransform.childCount)
                return;
            RectTransform.Edge xn;
            // For x, marginV picks the edge (value 0 is Left); for y, marginH picks Top or Bottom.
            if (axis == 0)
                xn = _marginV == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Right;
            else
                xn = _marginH == 0 ? RectTransform.Edge.Top : RectTransform.Edge.Bottom;
            Vector2 wSize = this.rectTransform.rect.size;

            var drivenSet = axis == 0
                ? DrivenTransformProperties.AnchoredPositionX | DrivenTransformProperties.SizeDeltaX
                : DrivenTransformProperties.AnchoredPositionY | DrivenTransformProperties.SizeDeltaY;
            for (int i = 0; i < _labels.Length; i++)
            {
                RectTransform tab = rectTransform.GetChild(i) as RectTransform;
                if (tab && tab != null)
                {
                    float size = wSize[axis];

                    var margin = (i == _selected ? 0 : _unselectMargin);
                    size -= margin;
                    tab.SetInsetAndSizeFromParentEdge(xn, margin, size);
                    _tracker.Add(this, tab, drivenSet);
                }
            }
        }

        #endregion

    }
}
