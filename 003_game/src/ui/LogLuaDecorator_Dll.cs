/*
 * Lets a Lua script draw a log item: each Draw call resolves the script key from luaFile once,
 * looks up the script's table and its "draw" function, and calls it with the table, a bridge
 * renderer rooted at root (or at the drawn object's transform), and the log data.
 */
namespace game.ui
{
    using pure;
    using pure.lua;
    using pure.refactor;
    using UnityEngine;
    using XLua;

    public abstract class LogLuaDecorator_Dll : MonoBehaviour, ILogDecorator
    {
        private class lua_bridge : UIRendererBase
        {
            private Transform _t;
            protected override Transform renderRoot => _t;

            internal void SetTransform(Transform s) => _t = s;
        }

        [Asset(".lua", "Lua脚本")] public string luaFile;

        public Transform root;

        private lua_bridge _bridge = new lua_bridge();

        private string _lua;

        void ILogDecorator.Draw(GameObject go, object data)
        {
            if (!go) return;

            if (string.IsNullOrEmpty(_lua)) _lua = LuaManager.GetLuaKey(luaFile);

            if (!LuaManager.TryGet(_lua, out LuaTable lt)) return;

            if (!lt.TryGet("draw", out LuaFunction fn)) return;

            if (root)
                _bridge.SetTransform(root);

            else
                _bridge.SetTransform(go.transform);

            fn.Action(lt, _bridge, data);
        }
    }
}
