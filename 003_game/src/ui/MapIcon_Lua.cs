/*
 * Minimap icon whose visibility is decided by a Lua instance created from the named script. Enter
 * calls onEnter with the icon and the entity id. UpdateNow shows the icon only when the host is in
 * range and onUpdate returns true. Exit calls onExit, disposes every callback and the table, then
 * returns the pooled GameObject. The module gate is disabled by passing -1.
 */
using System;
using game.ai.entity;
using game.physic;
using game.scene;
using pure.database;
using pure.lua;
using pure.refactor;
using pure.ui;
using pure.utils.memory;
using XLua;
using UnityEngine;

namespace game.ui
{
    public class MapIcon_Lua : MapIconBase
    {
        private MapStyle _style;

        private LuaTable _lua;
        private LuaFunction _on_enter;
        private LuaFunction _on_exit;
        private LuaFunction _on_update;


        public MapIcon_Lua(string name, ISceneObject en, MapContainer_Dll con, MapStyle st, string tb, bool rt) : base(en, con, rt, -1)
        {
            _style = st;
            // With an empty script name no table or callbacks exist. The icon is then never shown,
            // because get_visible requires onUpdate.
            if (!string.IsNullOrEmpty(tb))
            {
                LuaManager.TryCreateInstance(tb, out _lua);
                _lua.TryGet("onEnter", out _on_enter);
                _lua.TryGet("onExit", out _on_exit);
                _lua.TryGet("onUpdate", out _on_update);
            }

            GameObject go = GameObjectPool.Get(st.prefab);
            base.transform = go.GetComponent<RectTransform>();
            // The first TextBase under the prefab shows the name. A prefab without one shows no
            // label.
            TextBase tx = go.GetComponentInChildren<TextBase>();
            if (tx) tx.text = name;
        }

        public override void Enter()
        {
            base.Enter();

            if (_on_enter != null) _on_enter.Action(_lua, this, entity.id);
        }

        public override bool UpdateNow(double now, IModelEntity host)
        {
            bool vis = get_visible(host);
            active = vis;
            return vis;
        }

        private bool get_visible(ISceneObject host)
        {
            // Range is checked first, so Lua is not called for out-of-range entities. onUpdate
            // receives (table, icon, entity id, host id), and a missing callback means hidden.
            if (!_style.range.InRange(host.position, entity.position)) return false;
            return _on_update != null && _on_update.Func<LuaTable, MapIconBase, long, long, bool>(_lua, this, entity.id, host.id);
        }

        public override void Exit()
        {
            // onExit runs before anything is disposed. base.Exit runs last, so transform is still
            // set while the callback executes.
            if (_on_exit != null)
            {
                _on_exit.Action(_lua, this, entity.id);
                _on_exit.Dispose();
                _on_exit = null;
            }

            if (_on_enter != null) _on_enter.Dispose();
            if (_on_update != null) _on_update.Dispose();
            _on_enter = null;
            _on_update = null;
            if (_lua != null) _lua.Dispose();
            _lua = null;
            base.Exit();
        }
    }
}
