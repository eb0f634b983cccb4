/*
 * Adapts a Lua table of callbacks to the IItemAction interface that cells call into. Each hook
 * (draw, click, init, remove, selection, fade, size, drag and drop) is a cached LuaFunction. It is
 * invoked with the table as its first argument, then the cell and its data, and usually the index,
 * column and row. Missing hooks are skipped or answer a default. Dispose drops all references, and
 * releases the table only when this object read its hooks from the table.
 */
using System;
using pure.lang;
using pure.ui;
using pure.utils.debug;
using UnityEngine;
using XLua;

namespace game.ui {
    public class LuaItemAction : IItemAction {
        private LuaFunction _on_draw;
        private LuaFunction _on_remove;
        private LuaFunction _on_init;
        private LuaFunction _on_click;
        private LuaFunction _on_select_change;
        private LuaFunction _on_drag;
        private LuaFunction _on_drop;
        private LuaFunction _is_droppable;
        private LuaFunction _get_fade_control;
        private LuaFunction _get_is_dirty;

        /// <summary>
        /// True only for the table-based constructor; it decides whether Dispose also disposes the
        /// Lua table.
        /// </summary>
        private readonly bool _disposable;
        private LuaTable _lua;

        /// <summary>
        /// Hooks are read by key, and some Lua names differ from the fields, for example "dropable"
        /// and "sizeDirty".
        /// </summary>
        public LuaItemAction(LuaTable l) {
            this._lua = l;
            this._lua.TryGet("draw", out _on_draw);
            this._lua.TryGet("onRemove", out _on_remove);
            this._lua.TryGet("onInit", out _on_init);
            this._lua.TryGet("onClick", out _on_click);
            this._lua.TryGet("onSelectChange", out _on_select_change);
            this._lua.TryGet("onDrag", out _on_drag);
            this._lua.TryGet("onDrop", out _on_drop);
            this._lua.TryGet("dropable", out _is_droppable);
            this._lua.TryGet("getFadeControl", out _get_fade_control);
            this._lua.TryGet("sizeDirty", out _get_is_dirty);
            _disposable = true;
        }

        /// <summary>
        /// Takes the hooks directly, and the caller keeps ownership of the table, so Dispose will
        /// not dispose it.
        /// </summary>
        public LuaItemAction(LuaTable l
            , LuaFunction on_init
            , LuaFunction on_draw
            , LuaFunction on_click
            , LuaFunction on_select
            , LuaFunction on_drag
            , LuaFunction on_drop
            , LuaFunction droppable
            , LuaFunction on_remove
            , LuaFunction get_fade_control
            , LuaFunction size_dirty
        ) {
            this._lua = l;
            this._on_init = on_init;
            this._on_draw = on_draw;
            this._on_click = on_click;
            this._on_select_change = on_select;
            this._on_drag = on_drag;
            this._on_drop = on_drop;
            this._is_droppable = droppable;
            this._on_remove = on_remove;
            this._get_fade_control = get_fade_control;
            this._get_is_dirty = size_dirty;
            _disposable = false;
        }

        void IItemAction.Draw(ISelectableItem item, object data) {
            if (_on_draw) {
                _on_draw.Action(_lua, item, data, item.index, item.column, item.row);
            }
        }

        void IItemAction.OnClick(ISelectableItem item, object data) {
            if (_on_click) {
                _on_click.Action(_lua, item, data, item.index, item.column, item.row);
            }
        }

        /// <summary>
        /// Without a sizeDirty hook the size is never reported dirty; the hook gets the table,
        /// cell, data and index.
        /// </summary>
        bool IItemAction.IsSizeDirty(ISelectableItem item, object data) {
            return _get_is_dirty != null && _get_is_dirty.Func<LuaTable, ISelectableItem, object, int, bool>(_lua, item, data, item.index);
        }

        /// <summary>
        /// Called by the click binder: the function stored for a child gets the same arguments as
        /// onClick, and anything that is not a LuaFunction is ignored.
        /// </summary>
        void IItemAction.OnClosureClick(ISelectableItem item, object data, object call) {
            var lf = call as LuaFunction;
            if (lf != null) {
                lf.Action(_lua, item, data, item.index, item.column, item.row);
            }
        }

        void IItemAction.OnInit(ISelectableItem item, object data) {
            _on_init?.Action(_lua, item, data, item.index, item.column, item.row);
        }

        void IItemAction.OnRemove(ISelectableItem item, object data) {
            _on_remove?.Action(_lua, item, data, item.index, item.column, item.row);
        }

        /// <summary>
        /// Returns whether a Lua handler took the change; the handler receives the new selected
        /// flag in place of index, column and row.
        /// </summary>
        bool IItemAction.OnSelectChanged(ISelectableItem item, object data) {
            if (_on_select_change) {
                _on_select_change.Action(_lua, item, data, item.selected);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The fade direction is passed as its integer value; with no hook an empty string comes
        /// back.
        /// </summary>
        string IItemAction.GetFadeControl(ISelectableItem item, object data, CellFade_Dll.CellInOut inout) {
            if (_get_fade_control != null) {
                return _get_fade_control.Func<LuaTable, object, object, int, int, string>(_lua, item, data, item.index,
                    (int) inout);
            }

            return string.Empty;
        }

        /// <summary>
        /// A drop is considered only between cells driven by Lua actions: the hook gets this cell's
        /// table, the cell and its data, plus the dragged cell's table and data. Any other dragged
        /// object, a disposed table, a missing hook or a Lua error yields false, and errors are
        /// logged rather than thrown.
        /// </summary>
        bool IItemAction.IsDropAcceptable(ISelectableItem item, DragData d) {
            if (_lua != null) {
                try {
                    var cell = d.item as ISelectableItem;
                    if (cell == null) return false;
                    if (!(cell.itemAction is LuaItemAction lp)) {
                        return false;
                    }

                    return _is_droppable != null && _is_droppable.Func<LuaTable, object, object, object, object, bool>(
                               _lua, item, item.data, lp._lua, cell.data);
                }
                catch (Exception e) {
                    GlobalLogger.Error(e);
                }
            }

            return false;
        }

        void IItemAction.OnDrop(ISelectableItem item, string n, DragData dropper, DropStatus st) {
            // The drop status is converted to int; the dragged item and its data are passed on as
            // DragData holds them.
            _on_drop?.Action(_lua, item, item.data, item.index, dropper.item, dropper.data, (int) st);
        }

        void IItemAction.OnDrag(ISelectableItem item, string n, DragData dropper) {
            _on_drag?.Action(_lua, item, item.data, item.index, (int) dropper.status);
        }

        /// <summary>
        /// Clearing _lua first makes repeated calls return early; a table given to the hook-list
        /// constructor is left alone.
        /// </summary>
        void destory_lua() {
            var l = _lua;
            _lua = null;
            if (l == null) {
                return;
            }

            if (!_disposable) {
                return;
            }

            try {
                l.Dispose();
            }
            catch (Exception e) {
                GlobalLogger.Error(e);
            }
        }

        /// <summary>
        /// Function references are cleared in finally, so they are dropped even if releasing the
        /// table fails.
        /// </summary>
        public void Dispose() {
            try {
                destory_lua();
            }
            catch (Exception e) {
                GlobalLogger.Error(e);
            }
            finally {
                _on_init = null;
                _on_draw = null;
                _on_remove = null;
                _on_drag = null;
                _on_click = null;
                _on_select_change = null;
                _get_is_dirty = null;
                _on_drop = null;
                _is_droppable = null;
                _get_fade_control = null;
            }
        }
    }
}
