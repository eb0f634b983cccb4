/*
 * Scene-state action that closes the panels registered for the scene's type and calls the `stop`
 * function of a Lua table. It then stays running until `delay` seconds have passed. The Lua table
 * and function are looked up once from `luaFile` and cached on the action.
 */
using game.mediator;
using pure.behavior;
using pure.database.tree;
using pure.lua;
using pure.stateMachine.machine;
using pure.utils.debug;
using System;
using XLua;

namespace game.scene
{

    public class SceneAct_ClosePanel : CpxAction
    {
        public string luaFile;
        public float delay = 0;
        LuaFunction _call;
        LuaTable _lua;
        sealed class Context : RpxContext
        {
            public double duetime;
        }
        bool get_callback(out LuaTable self, out LuaFunction call)
        {
            // Lookup happens only while no table is cached and `luaFile` is set; if `Require`
            // returns null, the lookup repeats on the next start.
            if ((!_lua) && (!string.IsNullOrEmpty(luaFile)))
            {
                string name = LuaManager.GetLuaKey(luaFile);
                _lua = LuaManager.Require<LuaTable>(name);
                if (_lua != null)
                {
                    _call = _lua.Get<LuaFunction>("stop");
                }
                if (_call == null)
                {
                    GlobalLogger.Error(string.Format("{0} has no lua call start", luaFile));
                }
            }
            self = this._lua;
            call = this._call;
            return (call != null);
        }
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            SceneEntity scene = input.GetEntity<SceneEntity>();
            scene.Print("SceneAct_ClosePanel OnStart");
            PanelManager.CloseBySceneType(scene.sceneType);
            var opt = GetContext<Context>(input);
            // Example: with `now` at 10 and `delay` 0.5, `OnUpdate` completes on the first tick
            // where `now` exceeds 10.5. Because the test is strict, even a `delay` of 0 needs time
            // to advance.
            opt.duetime = input.now + delay;
            opt.status = CompStatus.RUNING;
            LuaTable self = null;
            LuaFunction call = null;
            if (get_callback(out self, out call))
            {
                // The table is passed as the first argument, as Lua method calls expect for
                // `self`.
                call.Action(self);
            }
        }
        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            Context opt = GetContext<Context>(input);

            if (input.now > opt.duetime)
            {
                opt.status = CompStatus.COMPLETE;
            }
            return opt.status.Get();
        }

    }
}
