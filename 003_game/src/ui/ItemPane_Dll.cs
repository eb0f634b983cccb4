/*
 * Concrete list pane that turns a data list into positioned item objects using an IGridFactory and
 * a GridLayoutCore on the same GameObject. SetList replaces the data, resets or clears the
 * selection, drops items whose data is gone and invalidates; Draw then runs staged passes (style,
 * size, data, position, select, render), each also flagging the stages after it. Only items the
 * layout reports visible are created or attached, and hidden ones stay cached for reuse. Item
 * clicks update the selection, are raised on this pane's item event and then passed to the nearest
 * enclosing IDataPane, so events bubble through nested panes.
 */
using System;
using System.Collections.Generic;
using pure.database;
using pure.lua;
using pure.ui;
using pure.utils.events;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;

namespace game.ui
{
   

    [LuaCallCSharp]
    public abstract class ItemPane_Dll:ItemPaneCore,IDataPane
    {
        [SerializeField] private GameObject[] _skinList=new GameObject[0];
        [SerializeField] private int _skinIndex;
        private IGridFactory _factory;
        /// <summary>
        /// Fallback used whenever no factory has been set, so _factory is non-null after OnEnable.
        /// </summary>
        private IGridFactory _demoFactory=new GridFactory_Nothing();

        private GridLayoutCore _layout;
        [NonSerialized] private SimpleEvent<string, ListEvent> _itemEvent=new SimpleEvent<string, ListEvent>();

        [BlackList]
        public int skinCount=>_skinList != null?_skinList.Length:0;

        [BlackList]
        GameObject IDataPane.GetSkinAt(int index)
        {
            if (_skinList != null && index >= 0 && index < _skinList.Length)
            {
                return _skinList[index];
            }
            return null;
        }

        GameObject IDataPane.GetSkinAt(string sk)
        {
            foreach (var go in _skinList)
            {
                // First skin whose GameObject name matches exactly wins; null when none does.
                if (go.name == sk)
                    return go;
            }
            return null;
        }

        public Action OnRender { get; set; }


        [BlackList]
        public int skinIndex
        {
            get=>_skinIndex;
            set=>_skinIndex=value;
        }

       

        protected override void OnEnable()
        {
            base.OnEnable();
            // Draw does nothing while no layout component is found.
            if(!_layout)
            _layout = GetComponent<GridLayoutCore>();
            ensure_factory();
        }

        private void ensure_factory()
        {
            if (_factory == null)
            {
                _demoFactory.pane = this;
                _factory = _demoFactory;
            }
        }

        [BlackList]
        public void SetList(IList<object> value)
        {
            value = value ?? ZeroBuffer<object>.Buffer;
            SetDataList(value);
            // With data present, the selection is reset against the new list and the change event
            // fires only if that reset changed something; with an empty list the selection is
            // cleared and the event always fires.
            if (dataProvider.Count > 0)
            {
                reset_selection();
               
            }
            else
            {
                ClearSelection();
                Invalidate(InvalidateType.Select);
                InvokeSelectionChangeEvent();
            }
            
            // Runs after SetDataList so GetDataIndex checks cached items against the new list.
            clear_item_list();
            Invalidate(InvalidateType.Data);
        }


        public void SetList(LuaTable value)
        {
            if (value)
            {
                // A Lua array is cast to object[]; otherwise null is passed on and becomes an
                // empty list.
                var objs = value.Cast<object[]>();
                SetList(objs);
            }
            else
            {
                SetList((IList<object>)null);
            }
        }


        protected override void Draw()
        {
            _factory.pane = this;
            if (!(_layout)) return;
           
            // Stages run from broadest to narrowest and each flags the ones after it, so a Style
            // change also drives the size, data, position, select and render checks below.
            if (IsInvalidate(InvalidateType.Style))
            {
                DrawStyle();
                Invalidate(InvalidateType.Size,false);
                Invalidate(InvalidateType.Select,false);
                Invalidate(InvalidateType.Data,false);
                Invalidate(InvalidateType.Render,false);
            }
           

            if (IsInvalidate(InvalidateType.Size))
            {
                DrawLayout();
                Invalidate(InvalidateType.Position,false);
                Invalidate(InvalidateType.Data,false);
                Invalidate(InvalidateType.Render,false);
            }


            if (IsInvalidate(InvalidateType.Data))
            {
                _layout.SetDirty();
                render_datas();
                Invalidate(InvalidateType.Position,false);
                Invalidate(InvalidateType.Render,false);
            }
            
            
            
            if (IsInvalidate(InvalidateType.Position))
            {
                update_render_status();
                Invalidate(InvalidateType.Render,false);
            }

         
            
            if (IsInvalidate(InvalidateType.Select))
            {
                UpdateSelection();
                Invalidate(InvalidateType.Render,false);
            }

            if (IsInvalidate(InvalidateType.Render))
            {
                OnRender?.Invoke();
                
            }
        }



        private void reset_selection()
        {
            // ResetSelection reports whether anything changed; only then are a redraw and a change
            // event requested.
            if ( selection != null&&selection.ResetSelection((dataProvider)))
            {
                Invalidate(InvalidateType.Select);
                InvokeSelectionChangeEvent();
            }
        }

    

        private void render_datas()
        {
            // The base CalcViewportRect gives false with a zero rect, and that flag is passed on
            // to the layout's visibility test.
            bool validRect = CalcViewportRect(out var clipping);
            for (int i = 0, n = dataProvider.Count; i < n; i++)
            {
                // Items outside the visible area are skipped here; update_render_status detaches
                // them.
                if (_layout.CalcItemVisible(dataProvider[i], i, clipping, validRect))
                {
                    render_item((dataProvider[i]), i);
                }
            }
        }

        private void update_render_status()
        {
          
            bool validRect = CalcViewportRect(out var clipping);

            for (int i = 0, n = dataProvider.Count; i < n; i++)
            {
                
                if (_layout.CalcItemVisible(dataProvider[i], i,clipping,validRect))
                {
                    var item=render_item((dataProvider[i]), i);
                    if (item != null)
                    {
                        item.AddToParent(rectTransform);
                    }
                }
                else
                {
                    if (renderHash.TryGetValue(dataProvider[i],out var item))
                    {
                        // The item stays in renderHash, unlike in clear_item_list, so bringing it
                        // back into view reuses it instead of calling the factory.
                        item.RemoveFromParent(false);
                    }
                }
            }
        }

        private ISelectableItem render_item(object data, int index)
        {
            
            // A new item is created, positioned and drawn at once; a cached item is redrawn only
            // when dirty, and clean items come back untouched.
            if (!renderHash.TryGetValue(data, out var item))
            {
             item=   create_and_render_item(data, index);
             item.DrawNow();
            }
            else
            {
                if (item.isDirty)
                {
                
                
                    // Index can change when the list is replaced; an item moved from index 5 to 2
                    // gets its column, row and position recomputed for 2.
                    item.index=index;
                    _layout.CalcColumnRow(item, index);
                    // Items accept selection clicks when either single or multiple selection is
                    // on.
                    item.selectable=selectable||allowMultipleSelecton;
                    item.selected=selection.IsSelected(data);
                    item.AddToParent(rectTransform);
                    _layout.Position(item);
                    item.DrawNow();
                }
               
            }

            return item;
        }

        private ISelectableItem create_and_render_item(object data,int at)
        {
           

            var result = create_item(data,at);
            // layerPolicy is copied from the layout only at creation.
            result.layerPolicy = _layout.layerPolicy;
            result.AddToParent(rectTransform);
            _layout.Position(result);
            
            return result;
        }

      
        private ISelectableItem create_item(object data,int at)
        {
            // Data that already has an item never gets a second one.
            if (renderHash.TryGetValue(data, out var result))
            {
                return result;
            }

         
            
                
            result = _factory.CreateInstance(data, at);
            if (result == null)
            {
                // A factory that yields no item is a hard error rather than a skipped row.
                throw new Exception(" no Type or Factory  found to create the item");
                    
            }
            result.index = at;
            _layout.CalcColumnRow(result, at);
            result.data = data;
            result.selectable = selectable||allowMultipleSelecton;
            result.selected = selection != null && selection.IsSelected(data);
            // Removed again in clear_item_list when the item is dropped.
            result.eventHandler.AddListener(item_interactive_handler);
            try
            {
                // A failed Add is rethrown with the pane's hierarchy path and the key, after a
                // LuaTable key is dumped through the Lua Logger module's detail function.
                renderHash.Add(data,result);
            }
            catch (Exception e)
            {
                if (data is LuaTable)
                {
                    var logger=LuaManager.Require<LuaTable>("Logger");
                    var detail = logger.Get<LuaFunction>("detail");
                    detail.Action(data);
                }
                throw new Exception($"{GameObjectUtils.GetFullPath(transform)} key [{data}] conflit",e);
            }
            
            return result;
        }
        

       

        protected override ISelectableItem CreateItem(object data)
        {
            // Uses the data's position in the current list so the new item gets the matching
            // column and row.
            int dataIndex=GetDataIndex(data);
           
            return create_item(data,dataIndex);
        }

        private void item_interactive_handler(ListEvent evt)
        {
            // Only action 0 is handled, as a click; other actions are ignored here.
            if (evt.action == 0)
            {
                on_item_click(evt);
            }
        }
        
        private void on_item_click(ListEvent evt)
        {
            var item=  evt.item;
            
            // Clicks on items without data still bubble up but never change the selection.
            if (item.data != null)
            {
                if (selection != null && selection.OnItemClick(item))
                {
                    Invalidate(InvalidateType.Select);
                    InvokeSelectionChangeEvent();
                    


                }
            }

            invoke_clickevent(evt);
        }

        private void invoke_clickevent(ListEvent evt)
        {
            _itemEvent?.Invoke(name, evt);
            // Starting at the parent avoids finding this pane; GetComponentInParent also checks
            // the parent itself, and the pane found repeats this step, passing the event further
            // up.
            var target=transform.parent;
            
            if (target)
            {
             var pane=   target.GetComponentInParent<IDataPane>();
             pane?.InvokeListEvent(evt);
            }
            
        }

        private void clear_item_list()
        {
            // Stale keys are collected first and removed after enumeration, so the dictionary is
            // not modified while being iterated.
            using var staleScope = new RecycleListVO<object>();
            var staleKeys = staleScope.list;
            foreach (var data in renderHash)
            {
                var key = data.Key;
                var item= renderHash[key];
                  
                // Items whose data is still listed are kept and marked dirty so render_item
                // updates their index and position.
                if (GetDataIndex(key)==-1)
                {
                    item.eventHandler.RemoveListener(item_interactive_handler);
                    item.RemoveFromParent(true);
                    staleKeys.Add(key);
                }
                else
                {
                    item.MarkDirty();
                }


            }

            for (int i = 0; i < staleKeys.Count; i++)
            {
                renderHash.Remove(staleKeys[i]);
            }
           
        }

        void IDataPane.SetFactory(IGridFactory val)
        {
            set_factory(val);
        }

        private void set_factory(IGridFactory val)
        {
            // Setting the current factory again rebuilds nothing.
            if (Equals(val, _factory)) return;

            // Null restores the fallback. Switching empties the data list, then detaches and
            // forgets every cached item, so items from the old factory are never reused.
            _factory = val ??_demoFactory;
            SetList(ZeroBuffer<object>.Buffer);
            _factory.pane = this;
            foreach (var e in renderHash)
            {
                e.Value.RemoveFromParent(true);
            }

            renderHash.Clear();
            Invalidate(InvalidateType.Data);
        }

        

      
        void IDataPane.InvokeListEvent(ListEvent evt)
        {
            invoke_clickevent(evt);
        }

        public GameObject[] GetInstantiatePrefabs()
        {
            return _skinList;
        }

        public void AddListener(Action<string,ListEvent> action)
        {
            _itemEvent.AddListener(action);
        }
        public void RemoveListener(Action<string,ListEvent> action)
        {
            _itemEvent.RemoveListener(action);
        }

        public override void RemoveAllListeners()
        {
            base.RemoveAllListeners();
            _itemEvent.RemoveAllListeners();
        }

        public override void AddListener(LuaFunction call)
        {
            // Lua listeners receive the same arguments as C# ones: this pane's name and the
            // ListEvent.
            _itemEvent.AddListener(call.Cast<Action<string,ListEvent>>());
        }

        public override void RemoveListener(LuaFunction call)
        {
            _itemEvent.RemoveListener(call.Cast<Action<string,ListEvent>>());
        }
      


        void IValueField<object>.SetValue(object val)
        {
            // Object value access maps to selectedData, while the int value on the base maps to
            // selectedIndex.
            selectedData = val;
        }

        object IValueField<object>.GetValue()
        {
            return selectedData;
        }
        protected override void OnDestroy()
        {
            // Base teardown runs first; the factory is then disposed, including the fallback when
            // it is the current one.
            base.OnDestroy();
            if (_factory != null)
            {
                _factory.Dispose();
                _factory = null;
            }
            
            _itemEvent.RemoveAllListeners();
        }
        


    }
}
