/*
 * A virtualized list and grid pane. SetList stores data, reconciles the selection, prunes item
 * views whose data has left the list, and marks data invalid. Draw then handles invalidation flags
 * in a fixed order: Style, Size, Data, Select, ScrollPreset, Scroll, State; each stage also marks
 * the later ones. Item views come from an IGridFactory and are cached in renderHash by data
 * object. GridLayoutCore decides which indices fall inside the viewport and where they go. Clicks
 * update the selection, raise the item event and bubble to the nearest IDataPane above. Scroll
 * position and an optional pager control follow each other.
 */
#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using pure.database;
using pure.lang;
using pure.refactor;
using pure.ui;
using pure.utils;
using pure.utils.debug;
using pure.utils.events;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;
using UnityEngine.UI;
using XLua;

#endregion

namespace game.ui
{
    [LuaCallCSharp]
    public abstract class UIDataPane_Dll :
        BaseDataPane,
        IDataPane,
        IValueField<object>,
        IPreInstantiatable
    {
        [SerializeField]
        private GameObject[] _skinList = new GameObject[0];

        public int skinCount {
            // Returns 0 when the skin array is null.
            get { return _skinList == null ? 0 : _skinList.Length; }
        }

        GameObject IDataPane.GetSkinAt(string sk)
        {
            // Returns the first skin whose GameObject name equals sk, or null if none matches.
            foreach (GameObject item in _skinList) {
                if (item.name != sk) continue;
                return item;
            }
            return null;
        }

        public  GameObject GetSkinAt(int index)
        {
            // An index outside the array, or a null array, yields null instead of an exception.
            if (_skinList != null && index >= 0 && index < _skinList.Length)
                return _skinList[index];

            return null;
        }

        [SerializeField]
        private int _skinIndex = 0;

        public int skinIndex {
            get { return _skinIndex; }
            set { _skinIndex = value; }
        }

        /// <summary>
        /// The last content size computed by the layout. update_content_size and ScrollToIndex both
        /// refill it.
        /// </summary>
        [NonSerialized]
        private Vector2 _contentSize = Vector2.zero;

        protected override void OnEnable()
        {
            base.OnEnable();
            // The pager sync is active only when controlObj implements ISelectableContainer.
            _pager = controlObj as ISelectableContainer;
            if (_pager != null) {
                _pager.AddListener(on_pager_changed);
            }
            if (!_layout) {
                _layout = GetComponent<GridLayoutCore>();
            }

            ensure_factory();
        }

        private void ensure_factory()
        {
            // A factory that is already set is kept; only a missing one is replaced by the
            // default, which gets this pane as owner.
            if (_factory == null) {
                _demoFactory.pane = this;
                _factory = _demoFactory;
            }
        }

        [BlackList, SerializeField]
        public UICore controlObj;

        /// <summary>
        /// Raised with this pane's name and the ListEvent for each item click, including clicks
        /// bubbled up from child panes.
        /// </summary>
        [NonSerialized]
        private SimpleEvent<string, ListEvent> _itemEvent = new SimpleEvent<string, ListEvent>();

        private IGridFactory _demoFactory = new GridFactory_Nothing();

        private ISelectableContainer _pager;

        [SerializeField]
        private GridLayoutCore _layout;

        private IGridFactory _factory;

        ///////////////////////////////////////////////////////////
        //           Data List

        /// <summary>
        /// 设置数据表
        /// </summary>
        [BlackList]
        public void SetList(IList<object> value)
        {
            // A null list becomes a shared empty buffer, so the code below never sees null.
            value = value ?? ZeroBuffer<object>.Buffer;

            SetDataList(value);
            // With data present, the selection is reset, and the change event fires only if
            // ResetSelection reports a change. With no data, the selection is cleared and the
            // event always fires.
            if (dataProvider.Count > 0) {
                if (selection != null && selection.ResetSelection(dataProvider)) {
                    Invalidate(InvalidateType.Select);
                    InvokeSelectionChangeEvent();
                }
            } else {
                ClearSelection();
                Invalidate(InvalidateType.Select);
                InvokeSelectionChangeEvent();
            }

            _layout.SetDirty();
            // Removes views for data that left the list and re-indexes the rest as dirty, so the
            // Data draw puts them in their new places.
            clear_item_list();
            Invalidate(InvalidateType.Data);
        }

        /// <summary>
        /// 对Lua函数表的扩展的自定义函数
        /// </summary>
        public void SetList(LuaTable value)
        {
            // A value that tests false is handled like null, which gives an empty list.
            if (value) {
                SetList(value.Cast<object[]>());
            }else {
                SetList((IList<object>) null);
            }
        }

        protected override void Draw()
        {
            if (!_layout) return;

            if (_factory == null)
                return;

            // A style change sets every later stage and dirties the layout, because any item may
            // need rebuilding.
            if (IsInvalidate(InvalidateType.Style)) {
                DrawStyle();
                Invalidate(InvalidateType.Size, false);
                Invalidate(InvalidateType.Select, false);
                Invalidate(InvalidateType.Data, false);
                Invalidate(InvalidateType.State, false);
                
                _layout.SetDirty();
            }

            // A size change moves items, so scroll, data and state are marked as well.
            if (IsInvalidate(InvalidateType.Size)) {
                DrawLayout();
                Invalidate(InvalidateType.Scroll, false);
                Invalidate(InvalidateType.Data, false);
                Invalidate(InvalidateType.State, false);
            }

            if (IsInvalidate(InvalidateType.Data)) {
                update_content_size();
                render_data_list();
                Invalidate(InvalidateType.Scroll, false);
                Invalidate(InvalidateType.State, false);
            }

            if (IsInvalidate(InvalidateType.Select)) {
                UpdateSelection();
            }

            if (IsInvalidate(InvalidateType.ScrollPreset)) {
                DrawScrollPreset();
                Invalidate(InvalidateType.Scroll, false);
                Invalidate(InvalidateType.State, false);
            }

            if (IsInvalidate(InvalidateType.Scroll)) {
                draw_scroll();
                Invalidate(InvalidateType.State, false);
            }

            // State is reached by every stage above it, so OnRender runs after any redraw.
            if(IsInvalidate(InvalidateType.State)) {
                OnRender?.Invoke();
            }
        }

        /// <summary>
        /// Visible entries are drawn or created. Entries outside the viewport that already have a
        /// view are only repositioned, not detached.
        /// </summary>
        private void render_data_list()
        {
            bool hasViewport = CalcViewportRect(out Rect viewRect);

            int dataCount = dataProvider.Count;
            for (int i = 0; i < dataCount; i++) {
                object item = dataProvider[i];
                if (_layout.CalcItemVisible(item, i, viewRect, hasViewport)) {
                    render_item(item, i);
                }else {
                    if (renderHash.TryGetValue(item, out var g)) {
                        _layout.Position(g);
                    }
                }
            }
        }

        private void update_content_size()
        {
            bool hasViewport = CalcViewportRect(out Rect viewRect);
            // The layout writes the size into _contentSize. The scroll rect then recomputes its
            // layout so the new content size takes effect.
            _layout.CalcContentSize(viewRect, hasViewport, ref _contentSize);
            content.sizeDelta = _contentSize;

            if (clipRect) {
                clipRect.SetLayoutHorizontal();
                clipRect.SetLayoutVertical();
            }
        }

        /// <summary>
        /// Draws every visible entry and detaches views that scrolled out, marking them dirty so
        /// render_item reattaches them. The first visible index and the count go to onScroll;
        /// visible indices 3 to 7 give onScroll(3, 5).
        /// </summary>
        private void draw_scroll()
        {
            using (RecycleListVO<ISelectableItem> sublist = new RecycleListVO<ISelectableItem>()) {
                bool hasViewport = CalcViewportRect(out Rect viewRect);

                List<ISelectableItem> processedList = sublist.list;
                bool dps = _layout.depthSensitive;
                // A sentinel for the lowest visible index. If nothing is visible, onScroll
                // receives 10000000 and 0.
                int startIndex = 10000000;
                int renderCount = 0;

                int dataCount = dataProvider.Count;
                for (int i = 0; i < dataCount; i++) {
                    var item = dataProvider[i];
                    if (_layout.CalcItemVisible(item, i, viewRect, hasViewport)) {
                        var g = render_item(item, i);

                        // For depth-sensitive layouts, visible views are collected in data order
                        // and passed to UpdateDepth.
                        if (dps) {
                            processedList.Add(g);
                        }

                        if (i < startIndex) {
                            startIndex = i;
                        }
                        
                        ++renderCount;
                    } else {
                        if (!renderHash.TryGetValue(item, out var g))
                            continue;

                        g.RemoveFromParent(false);
                        g.MarkDirty();
                    }
                }

                if (_layout.depthSensitive) {
                    _layout.UpdateDepth(processedList);
                }
                
                onScroll?.Invoke(startIndex, renderCount);
            }
        }

        [BlackList]
        public Action<int, int> onScroll;

        /// <summary>
        /// Handles three cases. A data object with no view gets a new one. A dirty view, whether
        /// detached or re-indexed, gets its index, cell, selectable and selected state refreshed
        /// and is reattached. A clean view is left as is unless the layout forces repositioning.
        /// </summary>
        private ISelectableItem render_item(object data, int index)
        {
            if (!renderHash.TryGetValue(data, out ISelectableItem magicKeyItem)) {
                magicKeyItem = create_and_render_item(data);
                magicKeyItem.DrawNow();
                
            } else if (magicKeyItem.isDirty) {
                magicKeyItem.index = index;
                _layout.CalcColumnRow(magicKeyItem, index);
                magicKeyItem.selectable = selectable || allowMultipleSelecton;
                magicKeyItem.selected = selection.IsSelected(data);

                magicKeyItem.AddToParent(content);
                _layout.Position(magicKeyItem);

                magicKeyItem.DrawNow();
            }

            if (_layout.forceReposition) {
                _layout.Position(magicKeyItem);
            }

            return magicKeyItem;
        }

        private ISelectableItem create_and_render_item(object data)
        {
            ISelectableItem g = CreateItem(data);
            g.layerPolicy = _layout.layerPolicy;
            g.selected = selection.IsSelected(data);
            g.AddToParent(content);
            _layout.Position(g);
            return g;
        }

        protected override ISelectableItem CreateItem(object data)
        {
            // The factory receives the data's current index in the provider.
            int itemIndex = GetDataIndex(data);
            ISelectableItem g = null;
            
            if (_factory != null) {
                g = _factory.CreateInstance(data, itemIndex);
                g.layerPolicy = _layout.layerPolicy;
            }

            if (g == null) {
                // Also thrown when no factory is set, because g stays null.
                throw new UnityException(" no Type or Factory  found to create the item");
            }
            
            g.index = itemIndex;
            _layout.CalcColumnRow(g, itemIndex);
            g.data = data;
            g.selectable = selectable || allowMultipleSelecton;
            // Every created view sends its events to item_interactive_handler; clear_item_list
            // removes this link when the view is dropped.
            g.eventHandler.AddListener(item_interactive_handler);
            renderHash.Add(data, g);
            return g;
        }

        private void item_interactive_handler(ListEvent evt)
        {
            // Only CLICK actions are acted on; other actions are ignored.
            switch (evt.action) {
                case ListAction.CLICK: {
                    on_item_click(evt);
                    break;
                }
            }
        }

        /// <summary>
        /// item 点击处理
        /// </summary>
        private void on_item_click(ListEvent evt)
        {
            ISelectableItem g = evt.item;
            // A view without data skips selection handling, but the click is still raised.
            if (g.data != null) {
                if (selection != null && selection.OnItemClick(g)) {
                    Invalidate(InvalidateType.Select);
                    InvokeSelectionChangeEvent();
                }
            }

            invoke_clickevent(evt);
        }

        private void invoke_clickevent(ListEvent evt)
        {
            if (_itemEvent != null) {
                _itemEvent.Invoke(name, evt);
            }

            // The search starts at the parent transform, so this pane does not find itself. The
            // event moves up one pane level per call.
            var parent = transform.parent;
            if (parent) {
                var p = parent.GetComponentInParent<IDataPane>();
                p?.InvokeListEvent(evt);
            }
        }

        public void FadeList(LuaFunction call)
        {
            // The one-argument form always fades out.
            do_fadeout(CellFade_Dll.CellInOut.Out, call);
        }

        public void FadeList(int inOut, LuaFunction call)
        {
            do_fadeout((CellFade_Dll.CellInOut) inOut, call);
        }

        private void do_fadeout(CellFade_Dll.CellInOut inout, LuaFunction call)
        {
            GridFadeBase g = GetComponent<GridFadeBase>();
            // Without a GridFadeBase on this GameObject, no fade runs and the callback is never
            // called.
            if (g) {
                g.Fade(this, inout, call.Cast<Action>());
            }
        }

        void IDataPane.SetFactory(IGridFactory val)
        {
            internal_set_factory(val);
        }

        private void internal_set_factory(IGridFactory val)
        {
            // Setting the same factory does nothing. A null value restores the default factory.
            if (Equals(val, _factory))
                return;

            _factory = val ?? _demoFactory;
            _factory.pane = this;

            // Existing views came from the old factory, so all of them are detached and the cache
            // is emptied. The next Data draw then recreates them.
            foreach (KeyValuePair<object, ISelectableItem> item in renderHash) {
                item.Value.RemoveFromParent();
            }
            
            renderHash.Clear();
            Invalidate(InvalidateType.Data);
        }

        void IDataPane.InvokeListEvent(ListEvent evt)
        {
            invoke_clickevent(evt);
        }

        public Action OnRender { get; set; }

        public GameObject[] GetInstantiatePrefabs()
        {
            using (RecycleListVO<GameObject> vo = new RecycleListVO<GameObject>()) {
                var sublist = vo.list;
                sublist.AddRange(_skinList);
                // prefab comes from the base class; it is appended after all skins.
                sublist.Add(prefab);
                return sublist.ToArray();
            }
        }

        private void clear_item_list()
        {
            // The keys are copied to an array because entries are removed from renderHash inside
            // the loop.
            object[] keys = renderHash.Keys.ToArray();
            
            for (int i = 0, count = keys.Length; i < count; i++) {
                object data = keys[i];
                ISelectableItem item = renderHash[data];

                int renderIndex = GetDataIndex(data);
                // Data no longer in the list, with index -1, loses its click hook, is detached and
                // is dropped from the cache.
                if (renderIndex == -1) {
                    item.eventHandler.RemoveListener(item_interactive_handler);
                    item.RemoveFromParent();
                    renderHash.Remove(data);
                    continue;
                }

                item.index = renderIndex;
                _layout.CalcColumnRow(item, renderIndex);
                item.MarkDirty();
            }
        }

        public override void RemoveAllListeners()
        {
            base.RemoveAllListeners();
            _itemEvent.RemoveAllListeners();
        }

        public void AddListener(Action<string, ListEvent> action)
        {
            _itemEvent.AddListener(action);
        }

        public void RemoveListener(Action<string, ListEvent> action)
        {
            _itemEvent.RemoveListener(action);
        }

        public override void AddListener(LuaFunction call)
        {
            _itemEvent.AddListener(call.Cast<Action<string, ListEvent>>());
        }

        public override void RemoveListener(LuaFunction call)
        {
            _itemEvent.RemoveListener(call.Cast<Action<string, ListEvent>>());
        }

        /// <summary>
        /// Maps the normalized scroll position to a pager index as (int)(length * (position -
        /// 0.001)). With length 4, a position of 0.5 gives 1 and a position of 1 gives 3. A
        /// position of 0 gives -0.004, which truncates to 0. When both axes scroll, the vertical
        /// result wins.
        /// </summary>
        protected override void OnScrollChanged(Vector2 scroll)
        {
            base.OnScrollChanged(scroll);

            if (_pager != null) {
                int idx = _pager.selectedIndex;
                int curIdx = 0;
                if (clipRect.horizontal) {
                    curIdx = (int) (_pager.length * (scrollPosition.x - 0.001));
                }

                if (clipRect.vertical) {
                    curIdx = (int) (_pager.length * (scrollPosition.y - 0.001));
                }

                if (curIdx >= 0 && curIdx < _pager.length) {
                    if (idx != curIdx) {
                        _pager.selectedIndex = curIdx;
                    }
                }
            }
        }

        private void on_pager_changed(string n)
        {
            // A pager with one page or none is ignored, which also avoids dividing by zero below.
            if(_pager == null || _pager.length <= 1)
                return;

            // The inverse mapping: with 4 pages, index 2 gives 2 / 3, about 0.667. Axes that do
            // not scroll stay at 0 in sp.
            float p = (float) _pager.selectedIndex / (_pager.length - 1);
            if (clipRect) {
                Vector2 sp = default;
                if (clipRect.horizontal) {
                    clipRect.horizontalNormalizedPosition = sp.x = p;
                }

                if (clipRect.vertical) {
                    clipRect.verticalNormalizedPosition = sp.y = p;
                }

                base.OnScrollChanged(sp);
            }
        }

        public void ScrollTo(object data)
        {
            // Unknown data gives index -1, which ScrollToIndex ignores.
            ScrollToIndex(dataProvider.GetDataIndex(data));
        }

        /// <summary>
        /// Recomputes the content size, then divides the item's offset by the scrollable extent.
        /// With content height 1000, view height 400 and item y 300, the result is 300 / 600 = 0.5.
        /// When the content fits in the view, the result is 0. The position is applied later
        /// through the ScrollPreset stage of Draw.
        /// </summary>
        public void ScrollToIndex(int index)
        {
            if(index < 0 || index >= dataProvider.Count)
                return;

            if (clipRect) {
                bool hasViewport = CalcViewportRect(out Rect viewRect);
                _layout.CalcContentSize(viewRect, hasViewport, ref _contentSize);
                Rect itemRect = _layout.CalcItemPos(index);

                Vector2 sp = default;
                if (clipRect.horizontal) {
                    float scrollW = _contentSize.x - viewRect.width;
                    sp.x = scrollW > 0 ? itemRect.x / scrollW : 0;
                }

                if (clipRect.vertical) {
                    float scrollH = _contentSize.y - viewRect.height;
                    sp.y = scrollH > 0 ? itemRect.y / scrollH : 0;
                }
                
                base.OnScrollChanged(sp);
                
                Invalidate(InvalidateType.ScrollPreset);
            }
        }

        void IValueField<object>.SetValue(object val)
        {
            selectedData = val;
        }

        object IValueField<object>.GetValue()
        {
            return selectedData;
        }

        protected override void OnDisable()
        {
            // Unsubscribes so a disabled pane does not react to the pager; OnEnable gets the pager
            // and subscribes again.
            if (_pager != null) {
                _pager.RemoveListener(on_pager_changed);
                _pager = null;
            }

            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Disposes whichever factory is current, including the default one.
            if (_factory != null) {
                _factory.Dispose();
                _factory = null;
            }

            _itemEvent.RemoveAllListeners();

            onScroll = null;
        }
    }
}
