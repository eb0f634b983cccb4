/*
 * Builds grid cells whose behaviour comes from a Lua table. The constructor reads the callbacks
 * from the table once. If the table defines createItem, each CreateInstance call asks it for a
 * fresh per-cell table, and the cell's action gets only that table. Otherwise every cell shares
 * the factory's own table and the callbacks looked up from it. The skin prefab comes from the
 * pane, chosen by pickPrefab's index, by pickSkin's name or as index 0; a pane carrying
 * GridLayoutFixRenderer_Dll instead has the skin at the cell's index wrapped directly. Dispose
 * releases every cached Lua function.
 */
using System;
using pure.lua;
using pure.utils.debug;
using pure.utils.memory;
using UnityEngine;
using Object = UnityEngine.Object;

namespace game.ui
{
    public class GridFactory_Lua : IGridFactory
    {
        private IDataPane _pane;
        /// <summary>
        /// Records whether the pane carries a GridLayoutFixRenderer_Dll. It is recomputed only when
        /// pane is set to a different object, so a renderer added to the same pane later is not
        /// noticed.
        /// </summary>
        private bool _fixRender;

        private readonly XLua.LuaFunction _on_draw;
        private readonly XLua.LuaFunction _on_remove;
        private readonly XLua.LuaFunction _on_init;
        private readonly XLua.LuaFunction _on_click;
        private readonly XLua.LuaFunction _on_select_change;
        private readonly XLua.LuaFunction _on_drag;
        private readonly XLua.LuaFunction _on_drop;
        private readonly XLua.LuaFunction _is_droppable;
        private readonly XLua.LuaFunction _pick_skin;
        private readonly XLua.LuaFunction _create_item;
        private readonly XLua.LuaFunction _pick_prefab;
        private readonly XLua.LuaFunction _get_fade_control;
        private readonly XLua.LuaFunction _get_is_dirty;

        private readonly XLua.LuaTable _lua;
        private readonly bool _instantiate;

        public IDataPane pane
        {
            get => _pane;
            set
            {
                if (_pane != value)
                {
                    _pane = value;
                    _fixRender = _pane is Component c && c.GetComponent<GridLayoutFixRenderer_Dll>();
                }
            }
        }

        /// <summary>
        /// Equality is by reference to the wrapped Lua table, so two factories over the same table
        /// compare equal. If either side is null the result is false, even when both are null. That
        /// makes a == null false and a != null true for a null reference.
        /// </summary>
        public static bool operator ==(GridFactory_Lua lhs, GridFactory_Lua rhs)
        {
            return !(lhs is null) && !(rhs is null) && lhs._lua == rhs._lua;
        }

        public static bool operator !=(GridFactory_Lua lhs, GridFactory_Lua rhs) => !(lhs == rhs);

        public override bool Equals(object o)
        {
            return o != null && GetType() == o.GetType() &&
                   o is GridFactory_Lua n && n._lua == _lua;
        }

        /// <summary>
        /// Keeps the hash consistent with Equals by hashing the same table. A factory with no table
        /// hashes to -1.
        /// </summary>
        public override int GetHashCode() => _lua != null ? _lua.GetHashCode() : -1;

        internal GridFactory_Lua(XLua.LuaTable f)
        {
            _lua = f;
            _lua.TryGet("createItem", out _create_item);
            _lua.TryGet("pickPrefab", out _pick_prefab);
            _lua.TryGet("pickSkin", out _pick_skin);
            // Setting createItem switches the factory to instantiate mode. In that mode the
            // callbacks below are never looked up and stay null, and LuaItemAction receives only
            // the table returned for each cell.
            _instantiate = _create_item != null;

            if (!_instantiate)
            {
                _lua.TryGet("onInit", out _on_init);
                _lua.TryGet("draw", out _on_draw);
                _lua.TryGet("onRemove", out _on_remove);
                _lua.TryGet("onClick", out _on_click);
                _lua.TryGet("onSelectChange", out _on_select_change);
                _lua.TryGet("onDrag", out _on_drag);
                _lua.TryGet("onDrop", out _on_drop);
                _lua.TryGet("dropable", out _is_droppable);
                _lua.TryGet("getFadeControl", out _get_fade_control);
                _lua.TryGet("sizeDirty", out _get_is_dirty);
            }
        }

        private static void destroy_luafucntion(XLua.LuaFunction a)
        {
            // Skips callbacks that were never found in the table, so Dispose can run over every
            // field without checks.
            if (a)
                a.Dispose();
        }

        public void Dispose()
        {
            destroy_luafucntion(_create_item);
            destroy_luafucntion(_pick_prefab);
            destroy_luafucntion(_pick_skin);

            destroy_luafucntion(_on_init);
            destroy_luafucntion(_on_draw);
            destroy_luafucntion(_on_remove);
            destroy_luafucntion(_on_click);
            destroy_luafucntion(_on_select_change);
            destroy_luafucntion(_on_drag);
            destroy_luafucntion(_on_drop);
            destroy_luafucntion(_is_droppable);

            destroy_luafucntion(_get_fade_control);
            destroy_luafucntion(_get_is_dirty);
        }

        ISelectableItem IGridFactory.CreateInstance(object data, int index)
        {
            // With no table the factory logs and calls CreateDemoCell, which throws. A missing Lua
            // table therefore ends cell creation with an exception.
            if (_lua == null)
            {
                GlobalLogger.Log("lua file lost");
                return CreateDemoCell();
            }

            XLua.LuaTable lua = _lua;
            // createItem is called with (pane, data, index), and the table it returns becomes the
            // target of this cell's actions. Without createItem the shared factory table is used.
            if (_create_item)
                lua = _create_item.Func<object, object, int, XLua.LuaTable>(pane, data, index);

            ISelectableItem item;
            // Fixed-render panes take the pane's skin at the cell index directly. pickPrefab and
            // pickSkin are bypassed for them.
            if (_fixRender)
            {
                item = new FixSelecableItem(_pane.GetSkinAt(index));
            }
            else
            {
                // select_skin already falls back to skin 0, so a failure here means even that skin
                // is missing, and CreateDemoCell then throws.
                if (!select_skin(data, index, out GameObject go))
                {
                    GlobalLogger.Error($"{this} prefab list is empty");
                    return CreateDemoCell();
                }

                item = new SelectableItem();
                item.SetPrefab(go);
            }

            item.itemAction = _instantiate
                ? new LuaItemAction(lua)
                : new LuaItemAction(lua, _on_init, _on_draw, _on_click, _on_select_change, _on_drag, _on_drop, _is_droppable, _on_remove, _get_fade_control,
                    _get_is_dirty);
            return item;
        }

        /// <summary>
        /// Tries pickPrefab first, and tries pickSkin only when pickPrefab is absent. A missing
        /// result from either one falls through to skin 0. For example, if the pane has no skin at
        /// the index pickPrefab returns, an error naming the pane's hierarchy path is logged and
        /// skin 0 is used instead.
        /// </summary>
        private bool select_skin(object data, int index, out GameObject go)
        {
            if (_pick_prefab != null)
            {
                var idx = _pick_prefab.Func<object, object, int, int>(_pane, data, index);
                go = pane.GetSkinAt(idx);
                if (go) return true;
                // The pane is cast to Component here only to build the hierarchy path for the log
                // message.
                Transform tf = ((Component)pane).transform;
                GlobalLogger.Error($"[{GameObjectUtils.GetFullPath(tf, null)}] pane {this} not find skin at {idx}");
            }
            else if (_pick_skin != null)
            {
                string s = _pick_skin.Func<object, object, int, string>(_pane, data, index);
                if (!string.IsNullOrEmpty(s))
                {
                    go = _pane.GetSkinAt(s);
                    if (go) return true;
                }
            }

            go = _pane.GetSkinAt(0);
            // The implicit bool conversion of UnityEngine.Object turns "skin 0 exists" into the
            // return value.
            return go;
        }

        /// <summary>
        /// Always throws, so every path that returns a demo cell aborts cell creation with an
        /// exception.
        /// </summary>
        private static ISelectableItem CreateDemoCell()
        {
            throw new Exception("Not Supported");
        }
    }
}
