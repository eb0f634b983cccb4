/*
 * Wraps one multicast Action delegate as a parameterless event. Listeners are added, removed,
 * cleared and fired through it, and Empty reports whether the delegate is null.
 */
using System;
using System.Runtime.CompilerServices;
using pure.lua;
using XLua;

namespace pure.utils.events
{
    public class SimpleEvent
    {
        private Action _actions;

        /// <summary>
        /// 添加事件监听，参数为 Action
        /// </summary>
        public void AddListener(Action listener)
        {
            // Removing the listener before adding it means adding the same listener twice still
            // leaves one copy, so it runs once per Invoke.
            this._actions -= listener;
            this._actions += listener;
        }

        /// <summary>
        /// 移除事件监听，参数为 Action
        /// </summary>
        public void RemoveListener(Action listener){
            this._actions -= @listener;
        }

        /// <summary>
        /// 事件触发方法
        /// </summary>
        public void Invoke()
        {
            // The null-conditional call makes Invoke do nothing when no listener is registered.
            this._actions?.Invoke();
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
