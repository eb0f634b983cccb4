/*
 * Base for panes that show a list of data objects as selectable items. The data list lives in a
 * DataProvider, the selection state in a DataSelection, and each rendered item is cached in
 * renderHash under the data object it shows, so one data object maps to at most one item. Setters
 * change state and then call Invalidate with a type such as Select or Data, leaving item updates
 * to a subclass's draw pass, which also supplies CreateItem. Listeners added here receive the
 * pane's GameObject name when the selection change event fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using pure.database;
using pure.ui;
using pure.utils.debug;
using pure.utils.events;
using pure.utils.task;
using UnityEngine;
using XLua;

namespace game.ui
{
   /// <summary>
   /// Payload handed to item event listeners; ItemPane_Dll treats action 0 as a click and forwards
   /// the same instance up to enclosing panes.
   /// </summary>
   [LuaCallCSharp]
    public class ListEvent
    {
        public int action;
        public ISelectableItem item;
        public object data;
        public int index;
        public int column;
        public int row;
    }

    public abstract class ItemPaneCore : UICore,IUIChangable, IValueField<int>
    {
        [SerializeField] private bool _selectable = true;
        [SerializeField] private bool _allowMultipleSelection=false;
        /// <summary>
        /// Mirrors _selectable and _allowMultipleSelection; the property setters and OnEnable copy
        /// those flags into it.
        /// </summary>
        private DataSelection _selection=new DataSelection();
        [NonSerialized]
        protected Dictionary<object,ISelectableItem> renderHash=new Dictionary<object,ISelectableItem>();
        protected DataProvider dataProvider=new DataProvider();
        private SimpleEvent<string> _changeEvent=new SimpleEvent<string>();
        
       protected abstract ISelectableItem CreateItem(object data);

      
       public abstract void AddListener(LuaFunction call);
       public abstract void RemoveListener(LuaFunction call);
       
       
       
       
      

        public bool selectable
        {
            get => _selectable;
            set
            {
                // Unchanged values skip the work; otherwise the selection gets the new flag and
                // UpdateStatus re-evaluates it against this pane.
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
            get=>_allowMultipleSelection;
            set
            {
                if (_allowMultipleSelection != value)
                {
                    _allowMultipleSelection =value;
                    _selection.allowMultipleSelection = value;
                    _selection.UpdateStatus(this);
                }
            }
        }

        protected DataSelection selection => _selection;
        
        public int length=>dataProvider.Count;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Serialized fields may have been set in the inspector without going through the
            // setters, so they are pushed into the selection on every enable.
            _selection.allowMultipleSelection=_allowMultipleSelection;
            _selection.selectable=selectable;
            _selection.UpdateStatus(null);

        }

        public int selectedIndex
        {
            // Gives -1 when there is no selection object; otherwise the selection maps its state
            // to an index in the current data list.
            get=>_selection?.GetSelectionIndex(dataProvider)??-1;
            set
            {
                if (_selection != null)
                {
                    _selection.SetSelectionIndex( dataProvider,value);
                    // Only the invalidate happens now; item highlight states are refreshed by
                    // UpdateSelection during the next draw.
                    Invalidate(InvalidateType.Select);

                }
            }
        }

        public object selectedData
        {
            get=>_selection?.selectedData;
            set
            {
                // Compares by reference, so assigning the already selected object requests no
                // redraw.
                if ((_selection != null)&&_selection.selectedData!=value)
                {
                    _selection.selectedData = value;
                    Invalidate(InvalidateType.Select);
                }
            }
        }
        
        public object[] selectedDatas =>_selection?.selectedDatas??ZeroBuffer<object>.Buffer;
        

        protected void ClearSelection()
        {
            if (_selection != null)
            {
                _selection.ClearSelection();
            }
        }

        
   
        public ISelectableItem DataToItem(object data)
        {

            
            
            // A cached item is returned as is; otherwise CreateItem builds one, and in
            // ItemPane_Dll that call also stores it in renderHash.
            if (!renderHash.TryGetValue(data, out var item))
            {
              
                item=CreateItem(data);
                
            }
            return item;
        }

        public ISelectableItem GetItemAt(int index)
        {
            var data = GetReferenceDataAt(index);
            // Null here means the index was out of range; a ReferenceNull placeholder is non-null
            // and still gets an item.
            if (data == null) return null;
            return DataToItem(data);
        }

        public ISelectableItem[] GetRenderItems()
        {
            return renderHash.Values.ToArray();
        }
        
        public object GetDataAt(int index)
        {
            var val = GetReferenceDataAt(index);
            // Out-of-range indices and ReferenceNull placeholders both come back as null.
            return val is ReferenceNull ? null : val;
        }

        private  object  GetReferenceDataAt(int index)
        {
            
            // For a list of 3, indices 0 to 2 read the provider, while -1 or 3 give null.
            return (dataProvider != null&&index>=0&&index<dataProvider.Count)?dataProvider[index]:null;
        }
        
        public bool IsSelected(object data)
        {
         return _selection!=null && _selection.IsSelected(data);
        }
        
        
        public bool Contains(object data)
        {
            return dataProvider != null && dataProvider.Contains(data);
        }

        protected void SetDataList(IList<object> providers)
        {
            dataProvider.SetData(providers);
            Invalidate(InvalidateType.Data);
        }

        protected void UpdateSelection()
        {
            if (_selection == null)return;
            // With neither single nor multiple selection enabled, items keep whatever selected
            // flag they already have.
            if(!_selection.allowMultipleSelection&&!_selection.selectable)return;
              
          foreach (var item in renderHash.Values)
          {
              
              // An item that is not selectable is shown unselected even when its data is in the
              // selection.
              item.selected=item.selectable&&_selection.IsSelected(item.referenceObject);
              
              
          }
        }

        protected int GetDataIndex(object data)
        {
            return  dataProvider.GetDataIndex(data);
        }

        private void clear_render_hash()
        {
            // A Dispose that throws is logged, and the finally block empties the cache in either
            // case so later draws rebuild items.
            try
            {
                foreach (var e in renderHash.Values)
                {
                    e.Dispose();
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

        protected override void DrawStyle()
        {
           
            // A style change drops every cached item and child object so the next data pass
            // recreates them.
            clear_render_hash();
            ClearChildren();
        }

        public void AddListener(Action<string> action)
        {
            _changeEvent.AddListener(action);
        }
        
        public void RemoveListener(Action<string> action)
        {
            _changeEvent.RemoveListener(action);
        }

        public virtual void RemoveAllListeners()
        {
          _changeEvent.RemoveAllListeners();  
        }

        protected void InvokeSelectionChangeEvent()
        {
          // The event argument is this GameObject's name, letting one handler tell several panes
          // apart.
          _changeEvent.Invoke(name);  
        }
        

        protected override void ClearChildren()
        {
            clear_render_hash();
            base.ClearChildren();
        }

        protected void DrawLayout()
        {
            
            // Marking every item dirty makes ItemPane_Dll's render_item reapply index, column,
            // row, selection and position on the next data pass.
            foreach (var item in   renderHash.Values)
            {
                item.MarkDirty();
            }
            
         
        }

        protected virtual bool CalcViewportRect(out Rect clipping)
        {
            // Default reports no valid viewport; subclasses override to supply a clipping rect for
            // visibility tests.
            clipping = Rect.zero;
            return false;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if(_selection!=null)_selection.ClearSelection();
        }

        protected override void OnDestroy()
        {
           RemoveAllListeners();
           dataProvider.SetData(null);
            base.OnDestroy();
            
        }

        public void SetValue(int val)
        {
            // Goes through selectedIndex, so setting the value also invalidates the selection.
            selectedIndex=val;
        }

        public int GetValue()
        {
            return selectedIndex;
        }
    }
}
