/*
 * Relays scroll changes from a UIDataPane_Dll as a ScrollVO of min and size, raised with this
 * GameObject's name. It listens to the pane's onScroll only while enabled and fires only when
 * either value differs from the last one sent.
 */
using System;
using pure.ui;
using pure.utils.events;
using UnityEngine.EventSystems;
using XLua;

namespace game.ui
{
  
    public abstract class ScrollIndexer_Dll : UIBehaviour,IUIChangable<ScrollVO>
    {
        [NonSerialized]
        private SimpleEvent<string,ScrollVO> _itemEvent=new SimpleEvent<string, ScrollVO>();
        public UIDataPane_Dll pane;
        private ScrollVO _vo;
        protected override void OnEnable()
        {
            // After a reset, the first scroll report is sent even if it repeats an earlier one,
            // unless it matches the reset value of (0, 0).
            _vo = default;
            if (pane)
            {
                // Removing before adding means the handler is never registered twice.
                pane.onScroll -=on_scroll;
                pane.onScroll += on_scroll;
                
            }
        }

        private void on_scroll(int v, int size)
        {
            if(_vo.min==v && _vo.size==size)return;
         _vo.min=v;
         _vo.size = size;
         _itemEvent.Invoke(name, _vo);
            
        }

        protected override void OnDisable()
        {
            if (pane)
            {
                pane.onScroll-=on_scroll;
            }
        }

        public void RemoveAllListeners()
        {
            _itemEvent.RemoveAllListeners();
        }
        
        public void AddListener(Action<string,ScrollVO> action)
        {
            _itemEvent.AddListener(action);
        }
        
        public void RemoveListener(Action<string,ScrollVO> action)
        {
            _itemEvent.RemoveListener(action);
        }

        public void AddListener(LuaFunction call)
        {
            _itemEvent.AddListener(call.Cast<Action<string,ScrollVO>>());
        }

        public void RemoveListener(LuaFunction call)
        {
            _itemEvent.RemoveListener(call.Cast<Action<string,ScrollVO>>());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            RemoveAllListeners();
        }

     
    }
}
