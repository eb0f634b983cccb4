/*
 * Keeps the shared data and selection state for scroll panes whose rows are selectable items. A
 * DataProvider holds the rows, a DataSelection tracks which rows are chosen, and renderHash maps
 * each row object to its item. Subclasses supply items through CreateItem and fill the rows with
 * SetDataList; changing the data or the selection calls Invalidate, and the redraw passes then
 * refresh the items. Listeners get the pane's name through a string event when
 * InvokeSelectionChangeEvent runs. The event is dropped on destroy, so listener calls made after
 * that do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pure.database;
using pure.ui;
using pure.utils.debug;
using pure.utils.events;
using pure.utils.memory;
using pure.utils.task;
using XLua;

namespace game.ui
{
    public abstract class BaseDataPane : BaseScrollPane, IUIChangable
    {
        #region public members

        [SerializeField]
        private bool _selectable = true;

        [SerializeField]
        private bool _allowMultipleSelection;

        /// <summary>
        /// The selection mirrors the two serialized flags; the property setters and OnEnable copy
        /// the flags into it before UpdateStatus runs.
        /// </summary>
        private DataSelection _selection = new DataSelection();

        [NonSerialized]
        protected Dictionary<object, ISelectableItem> renderHash = new Dictionary<object, ISelectableItem>();
        private DataProvider _dataProvider = new DataProvider();


        [NonSerialized]private  SimpleEvent<string> _changeEvent = new SimpleEvent<string>();

        public bool selectable
        {
            get { return _selectable; }
            // Selection status is refreshed only when the flag actually changes, so assigning the
            // same value costs nothing.
            set
            {
                if (_selectable != value)
                {
                    _selectable = value;
                    _selection.selectable = value;
                    _selection.UpdateStatus(this);
                }
            }
        }

        public bool allowMultipleSelecton
        {
            get { return _allowMultipleSelection; }
            set
            {
                if (_allowMultipleSelection != value)
                {
                    _allowMultipleSelection = value;
                    _selection.allowMultipleSelection = value;
                    _selection.UpdateStatus(this);
                }
            }
        }

        protected DataSelection selection
        {
            get { return _selection; }
        }

        protected DataProvider dataProvider => _dataProvider;

        public int length => dataProvider.Count;

        /// <summary>
        /// The flags are copied again here because serialized values can change while the object is
        /// disabled.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            _selection.allowMultipleSelection = _allowMultipleSelection;
            _selection.selectable = selectable;
            _selection.UpdateStatus(null);
        }

        public int selectedIndex
        {
            get { return _selection == null ? -1 : _selection.GetSelectionIndex(dataProvider); }
            set
            {
                if (_selection != null)
                {
                    _selection.SetSelectionIndex(dataProvider, value);
                    Invalidate(InvalidateType.Select);
                }
            }
        }

        public object selectedData
        {
            get { return _selection?.selectedData; }
            // The comparison is by object reference, so assigning the object already selected
            // skips the Select invalidation.
            set
            {
                if (_selection != null && selectedData != value)
                {
                    _selection.selectedData = value;
                    Invalidate(InvalidateType.Select);
                }
            }
        }
        
        public object[] selectedDatas
        {
            get
            {
                // With no selection this returns the shared empty buffer rather than a new array.
                if (_selection == null) return ZeroBuffer<object>.Buffer;
                return _selection.selectedDatas;
            }
        }
        protected void ClearSelection()
        {
            if (_selection != null)
            {
                _selection.ClearSelection();
            }
        }

        public object GetDataAt(int index)
        {
            // Rows the provider stores as ReferenceNull come back to callers as null.
            var refer = GetReferenceDataAt(index);
            return refer is ReferenceNull ? null : refer;
        }

        private object GetReferenceDataAt(int index)
        {
            // A negative index, an index at or past Count, or a missing provider gives null
            // instead of throwing.
            return _dataProvider != null && index >= 0 && index < _dataProvider.Count ? _dataProvider[index] : null;
        }

        public bool IsSelected(object data)
        {
            return _selection != null && _selection.IsSelected(data);
        }

        public bool Contains(object data)
        {
            return _dataProvider != null && _dataProvider.Contains(data);
        }

        public virtual ISelectableItem DataToItem(object data)
        {
            ISelectableItem renderer;

            // On a miss this method calls CreateItem but does not store the result in renderHash
            // itself.
            if (!renderHash.TryGetValue(data, out renderer))
                renderer = CreateItem(data);
            return renderer;
        }

        protected abstract ISelectableItem CreateItem(object data);

        public virtual ISelectableItem GetItemAt(int index)
        {
            // The raw reference is used here, so a ReferenceNull row still maps to an item while
            // GetDataAt reports it as null.
            object data = GetReferenceDataAt(index);
            return data == null ? null : DataToItem(data);
        }

        protected void SetDataList(IList<object> providers)
        {
            _dataProvider.SetData(providers);
            Invalidate(InvalidateType.Data);
        }

        protected void UpdateSelection()
        {
            if (_selection == null) return;
            // When both flags are off, the items' selected states are left untouched.
            if (!_selection.allowMultipleSelection && !_selection.selectable) return;
            foreach (var item in renderHash.Values)
            {
                item.selected = item.selectable && _selection.IsSelected(item.referenceObject);
            }
        }

        public ISelectableItem[] GetRenderItems()
        {
            // The pooled list goes back to its pool when disposed, so the items are copied out
            // with ToArray before the using block ends.
            using (
                RecycleListVO<ISelectableItem> listVo = new RecycleListVO<ISelectableItem>())
            {
                List<ISelectableItem> ret = listVo.list;
                foreach (var item in renderHash.Values)
                {
                    if (item.rendering) ret.Add(item);
                }
                return ret.ToArray();
            }
        }

        protected int GetDataIndex(object data)
        {
            return _dataProvider.GetDataIndex(data);
        }

        #region override methods

        protected void ClearRenderHash()
        {
            // Dispose is called on each item in turn; if one throws, the rest are skipped and the
            // error is logged. The finally block empties the hash either way, so stale items are
            // never reused.
            try
            {
                foreach (var renderer in renderHash.Values)
                {
                    renderer.Dispose();
                }
            }
            catch (Exception e)
            {
                GlobalLogger.Error(e);
            }
            finally
            {
                renderHash.Clear();
            }
        }

        protected override void DrawLayout()
        {
            base.DrawLayout();
            // A layout pass leaves the cached items in place and only marks each one dirty.
            foreach (var renderer in renderHash.Values)
            {
                renderer.MarkDirty();
            }
        }

        protected override void DrawStyle()
        {
            // Cached items are dropped before the style is redrawn, so the next DataToItem lookups
            // create new items through CreateItem.
            ClearRenderHash();
            base.DrawStyle();
        }

        #endregion

        #endregion

        #region selfEvent

        public void AddListener(Action<string> onChanged)
        {
            if (_changeEvent != null)
            {
                _changeEvent.AddListener(onChanged);
            }
        }

        public void RemoveListener(Action<string> onChanged)
        {
            if (_changeEvent != null)
            {
                _changeEvent.RemoveListener(onChanged);
            }
        }

        public virtual void RemoveAllListeners()
        {
            if (_changeEvent != null)
            {
                _changeEvent.RemoveAllListeners();
            }
        }

        public abstract void AddListener(LuaFunction call);


        public abstract void RemoveListener(LuaFunction call);

        protected void InvokeSelectionChangeEvent()
        {
            // The event carries the pane's GameObject name, which lets one listener tell several
            // panes apart.
            if (_changeEvent != null)
                _changeEvent.Invoke(name);
        }

        #endregion


        protected override void ClearChildren()
        {
            ClearRenderHash();
            base.ClearChildren();
        }


        protected override void OnDestroy()
        {
            if (_changeEvent != null)
                _changeEvent.RemoveAllListeners();
            _changeEvent = null;
            // Clearing the provider releases its row references before the base teardown runs.
            _dataProvider.SetData(null);
            base.OnDestroy();
        }
    }
}
