/*
 * Wraps one multicast Action<T0, T1> delegate as an event with two arguments. Listeners are added,
 * removed, cleared and fired with both values, and Empty reports whether the delegate is null.
 */
using System;
using System.Runtime.CompilerServices;
using pure.lua;
using XLua;

namespace pure.utils.events
{
    public class SimpleEvent<T0, T1>
    {
        private Action<T0, T1> _actions;

        /// <summary>
        /// 添加事件监听，参数为 Action
        /// </summary>
        public void AddListener(Action<T0, T1> listener)
        {
            // Removing the listener before adding it keeps at most one copy, so re-adding an
            // existing listener does not make it fire twice.
            this._actions -= listener;
            this._actions += listener;
        }

        /// <summary>
        /// 移除事件监听，参数为 Action
        /// </summary>
        public void RemoveListener(Action<T0, T1> listener){
            this._actions -= @listener;
        }

        /// <summary>
        /// 事件触发方法
        /// </summary>
        public void Invoke(T0 t0, T1 t1)
        {
            // The null-conditional call means invoking with no listeners does nothing.
            this._actions?.Invoke(t0, t1);
        }
        
        /// <summary>
        /// 移除该事件所有监听
        /// </summary>
        public void RemoveAllListeners(){
            this._actions = null;
        }
        
        /// <summary>
        /// 该事件监听是否为空
        /// </summary>
        public bool Empty()
        {
            return _actions == null;
        }
    }
}
