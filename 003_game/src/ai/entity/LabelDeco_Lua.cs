/*
 * Turns a Lua module into a label decorator. The constructor looks up the named module, calls its
 * `new` function when present to get an instance table, and caches each optional callback. Each
 * ILabelDeco method forwards to its callback with the table, the label and the label's entity id,
 * or falls back to a default when the callback is absent. OnExit runs the destroy callback and
 * then disposes the table and every cached function, so the decorator must not be used afterwards.
 */
using pure.lua;
using pure.stateMachine;
using UnityEngine;
using XLua;

namespace game.ai.entity
{
    public class LabelDeco_Lua:ILabelDeco
    {
        private LuaTable _lua;
        private readonly LuaFunction _onshow;
        private readonly LuaFunction _onhide;
        private readonly LuaFunction _destory;
        private readonly LuaFunction _init;
        private readonly LuaFunction _onupdate;
        private readonly LuaFunction _foceRender;
        private readonly LuaFunction _attachBone;
        private readonly LuaFunction _priority;
        private readonly LuaFunction _offset;
        private readonly LuaFunction _layer;
        /// <summary>
        /// Fallback for ForceRender when the Lua side defines no forceRender function.
        /// </summary>
        public bool force;
        /// <summary>
        /// Fallback bone name for AttachBone when the Lua side defines no attachBone function.
        /// </summary>
        public string bone = string.Empty;

        public LabelDeco_Lua(string lua)
        {
            LuaTable luaTable;
            if (!LuaManager.TryGet(lua, out luaTable))
            {
                _lua = null;
                // With no module found, the table and every callback stay null, so each method
                // uses its fallback and the event calls do nothing.
                return;
            }
            LuaFunction fun;
            if (luaTable.TryGet("new", out fun))
            {
                // With a `new` function, the returned instance table replaces the module table,
                // and callbacks are looked up on that instance.
                _lua = fun.Func<LuaTable>();
            }
            else
            {
                _lua = luaTable;
            }

            // Missing names leave their field null, and every call site checks for null before
            // invoking.
            _lua.TryGet("onShow",out _onshow);
            _lua.TryGet("onHide", out _onhide);
            _lua.TryGet("onInit", out _init);
            _lua.TryGet("onDestory", out _destory);
            _lua.TryGet("onUpdate", out _onupdate);
            _lua.TryGet("forceRender", out _foceRender);
            _lua.TryGet("attachBone", out _attachBone);
            _lua.TryGet("getPriority", out _priority);
            _lua.TryGet("getLayer", out _layer);
            _lua.TryGet("offset", out _offset);
        }

        /// <summary>
        /// The table is passed as the first argument, so Lua functions can be written as methods on
        /// it.
        /// </summary>
        private void call_lua(LuaFunction call,LabelBase label)
        {
            if(null == call) return;
            call.Action(_lua,label,label.entity.id);
        }

        void ILabelDeco.OnEnter(LabelBase label)
        {
            call_lua(_init, label);
        }

        void ILabelDeco.OnShow(LabelBase label)
        {
            call_lua(_onshow, label);
        }

        void ILabelDeco.OnHide(LabelBase label)
        {
            call_lua(_onhide, label);
        }

        bool ILabelDeco.ForceRender(LabelBase label)
        {
            return null == _foceRender ? force : _foceRender.Func<LuaTable, LabelBase, long, bool>(_lua, label,label.entity.id);
        }

        public string AttachBone(LabelBase label)
        {
            return null == _attachBone ? bone : _attachBone.Func<LuaTable, LabelBase, long, string>(_lua, label, label.entity.id);
        }

        /// <summary>
        /// Returns false with lv set to 0 when Lua supplies no priority, leaving the choice to the
        /// caller.
        /// </summary>
        bool ILabelDeco.GetPriority(LabelBase label, out int lv)
        {
            if (null != _priority)
            {
                lv = _priority.Func<LuaTable, LabelBase, long, int>(_lua, label, label.entity.id);
                return true;
            }
            lv = 0;
            return false;
        }

        bool ILabelDeco.GetLayer(LabelBase label, out int lv)
        {
            if (null != _layer)
            {
                lv = _layer.Func<LuaTable, LabelBase, long, int>(_lua, label, label.entity.id);
                return true;
            }
            lv = 0;
            return false;
        }

        /// <summary>
        /// Returns false with a zero vector when Lua supplies no offset function.
        /// </summary>
        bool ILabelDeco.GetOffset(LabelBase label, out Vector2 lv)
        {
            if (null != _offset)
            {
                lv = _offset.Func<LuaTable, LabelBase, long, Vector2>(_lua, label, label.entity.id);
                return true;
            }
            lv = default(Vector2);
            return false;
        }

        void ILabelDeco.OnUpdate(LabelBase label)
        {
            call_lua(_onupdate,label);
        }

        void ILabelDeco.OnExit(LabelBase label)
        {
            // The destroy callback runs before anything is disposed, so it can still use the
            // table.
            call_lua(_destory, label);

            if(null != _lua)
                _lua.Dispose();
            if (null != _onshow)
                _onshow.Dispose();
            if (null != _onhide)
                _onhide.Dispose();
            if (null != _onupdate)
                _onupdate.Dispose();
            if (null != _init)
                _init.Dispose();
            if (null != _destory)
                _destory.Dispose();
            if (null != _foceRender)
                _foceRender.Dispose();
            if (null != _attachBone)
                _attachBone.Dispose();
            if (null != _priority)
                _priority.Dispose();
            if (null != _layer)
                _layer.Dispose();
            if (null != _offset)
                _offset.Dispose();
        }
    }
}
