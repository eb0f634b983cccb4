/*
 * Wraps one multicast Action<T0, T1, T2> delegate as an event with three arguments. Listeners are
 * added, removed, cleared and fired with all three values, and Empty reports whether the delegate
 * is null.
 */
using System;
using System.Runtime.CompilerServices;
using pure.lua;
using XLua;

namespace pure.utils.events
{
    public class SimpleEvent<T0, T1, T2>
    {
        private Action<T0, T1, T2> _actions;

        /// <summary>
        /// 添加事件监听，参数为 Action
        /// </summary>
        public void AddListener(Action<T0, T1, T2> listener)
        {
            // Removing the listener before adding it keeps at most one copy, so repeated
            // AddListener calls with the same delegate still run it once per Invoke.
            this._actions -= listener;
            this._actions += listener;
        }

        /// <summary>
        /// 移除事件监听，参数为 Action
        /// </summary>
        public void RemoveListener(Action<T0, T1, T2> listener){
            this._actions -= @listener;
        }

        /// <summary>
        /// 事件触发方法
        /// </summary>
        public void Invoke(T0 t0, T1 t1, T2 t2)
        {
            // The null-conditional call makes invoking with no listeners do nothing.
            this._actions?.Invoke(t0, t1, t2);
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
