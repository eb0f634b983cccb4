/*
 * Lets script code attach a Lua function to a named clickable child of a cell, and routes that
 * child's clicks to the cell's item action. Set looks up the child, registers one shared listener
 * on its clickable component, and records the path, the component and the function. A later click
 * is matched back to a record by component name. Records live in a pooled list that Dispose or the
 * finalizer tears down, removing each listener first.
 */
using System;
using pure.ui;
using pure.utils.debug;
using pure.utils.events;
using pure.utils.memory;
using UnityEngine;
using XLua;

namespace game.ui {
    class ClosureClick : IDisposable {
        readonly ISelectableItem _item;
        RecycleList<closure> _list = new RecycleList<closure>();

        internal ClosureClick(ISelectableItem item) { this._item = item; }

        internal void Set(string path, object arg) {
            // A null, empty or "self" path all resolve to the same empty path, so they share one
            // record.
            if (string.IsNullOrEmpty(path)) {
                path = string.Empty;
            }

            if (path == "self") {
                path = string.Empty;
            }

            var renderer = ((UIRendererBase) _item).FindChild(path);
            var dispatcher = renderer ? renderer.GetComponent<IUIClickable>() : null;
            if (dispatcher == null) {
                GlobalLogger.Error($"{_item} has no clickable element {path}");
                return;
            }

            var call = arg as LuaFunction;
            // A path that is already registered is updated in place rather than registered twice:
            // an argument that is not a function removes the record, a function replaces the old
            // one, and no second listener is added.
            for (var i = 0; i < _list.Count; i++) {
                var c = _list[i];
                if (c.path == path) {
                    if (call == null) {
                        if (c.behavior != null) {
                            c.behavior.RemoveListener(on_click);
                        }
                        _list.RemoveAt(i);
                        return;
                    }

                    c.call = call;
                    return;
                }
            }

            dispatcher.AddListener(on_click);
            _list.Add(new closure(path, dispatcher, call));
        }

        private void on_click(string n) {
            if (_list == null) {
                return;
            }

            // Iterates over a pooled copy so that a callback which changes registrations cannot
            // disturb this loop; only the first record whose component name equals n fires.
            using (var value = new RecycleListVO<closure>())
            {
                var invokeList = value.list;
                invokeList.AddRange(_list);
                for (var i = 0; i < invokeList.Count; i++) {
                    var c = invokeList[i];
                    if (c.name == n) {
                        _item.itemAction.OnClosureClick(_item, _item.data, c.call);
                        return;
                    }
                }
            }
        }

        void do_dispose() {
            if (_list != null) {
                for (var i = 0; i < _list.Count; i++) {
                    var cb = _list[i].behavior;
                    if (cb != null) {
                        cb.RemoveListener(on_click);
                    }
                }

                _list.Dispose();
                _list = null;
            }
        }

        public void Dispose() {
            do_dispose();
            GC.SuppressFinalize(this);
        }

        ~ClosureClick() { do_dispose(); }

        class closure {
            internal readonly string path;
            internal readonly string name;
            internal readonly IUIClickable behavior;
            internal LuaFunction call;

            internal closure(string n, IUIClickable c, LuaFunction func) {
                path = n;
                behavior = c;
                call = func;
                name = ((Component) behavior).name;
            }
        }
    }
}
