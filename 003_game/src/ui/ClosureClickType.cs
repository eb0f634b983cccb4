/*
 * Generic counterpart of the plain click binder, for clickable children that report a value of
 * type T with each click. Registration works the same way: the path is resolved to a child, one
 * listener goes on its IUIClickable<T> component, and a record keeps the path, the component and
 * the Lua function. On a click the record is found by component name, and the Lua function is
 * called directly with the cell, its data, the function and the value, without going through the
 * item action.
 */
using System;
using pure.ui;
using pure.utils.debug;
using pure.utils.events;
using pure.utils.memory;
using UnityEngine;
using XLua;

namespace game.ui {
    class ClosureClickType<T> : IDisposable {
        readonly ISelectableItem _item;
        RecycleList<closure> _list = new RecycleList<closure>();

        internal ClosureClickType(ISelectableItem item) { this._item = item; }

        internal void Set(string path, object arg) {
            if (string.IsNullOrEmpty(path)) {
                path = string.Empty;
            }

            if (path == "self") {
                path = string.Empty;
            }

            var renderer = ((UIRendererBase) _item).FindChild(path);
            var dispatcher = renderer ? renderer.GetComponent<IUIClickable<T>>() : null;
            if (dispatcher == null) {
                GlobalLogger.Error($"{_item} has no clickable element {path}");
                return;
            }

            var call = arg as LuaFunction;
            // Registering a path again edits the existing record: passing anything but a
            // LuaFunction removes it, otherwise the function is swapped and no second listener is
            // added.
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

            if (call == null) {
                return;
            }

            dispatcher.AddListener(on_click);
            _list.Add(new closure(path, dispatcher, call));
        }

        private void on_click(string n, T v) {
            if (_list == null) {
                return;
            }

            // The pooled copy keeps iteration stable if the Lua callback adds or removes bindings;
            // the first name match wins.
            using (var value = new RecycleListVO<closure>())
            {
                var invokeList = value.list;
                invokeList.AddRange(_list);
                for (var i = 0; i < invokeList.Count; i++) {
                    var c = invokeList[i];
                    if (c.name == n) {
                        c.call.Action(_item, _item.data, c.call, v);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Runs once: the list is nulled afterwards, so the finalizer and any later click find
        /// nothing to do.
        /// </summary>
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

        ~ClosureClickType() { do_dispose(); }

        class closure {
            internal readonly string path;
            internal readonly string name;
            internal readonly IUIClickable<T> behavior;
            internal LuaFunction call;

            internal closure(string n, IUIClickable<T> c, LuaFunction func) {
                path = n;
                behavior = c;
                call = func;
                name = ((Component) behavior).name;
            }
        }
    }
}
