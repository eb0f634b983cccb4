/*
 * Scene-state action that waits until `SceneManager` reports no lockers, then opens the panels for
 * the scene's type and calls the `start` function of a Lua table loaded from `luaFile`. `OnStart`
 * creates the coroutine in the per-input context, and `OnUpdate` advances it one step per tick
 * until it ends.
 */
using game.mediator;
using pure.behavior;
using pure.database.tree;
using pure.lua;
using pure.stateMachine.machine;
using pure.utils.debug;
using System;
using System.Collections;
using XLua;

namespace game.scene
{

    public class SceneAct_OpenPanel : CpxAction
    {
        public string luaFile;

        LuaFunction _call;
        LuaTable _lua;
        class Context : RpxContext
        {
            public IEnumerator process;
        }
        bool get_lua(out LuaTable self, out LuaFunction call)
        {
            // The cache is keyed on `_call`, so a file without a `start` function is required
            // again and logged on every open.
            if ((!_call) && (!string.IsNullOrEmpty(luaFile)))
            {
                string name = LuaManager.GetLuaKey(luaFile);
                _lua = LuaManager.Require<LuaTable>(name);
                if (_lua != null)
                {
                    _call = _lua.Get<LuaFunction>("start");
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
        System.Collections.IEnumerator open_panel(SceneEntity scene)
        {
            // Panels open only once every scene lock is released; each tick yields while any
            // remain.
            while (SceneManager.GetLockerCount() > 0)
                yield return null;
            PanelManager.OpenBySceneType(scene.sceneType);
            LuaTable self = null;
            LuaFunction call = null;
            if (get_lua(out self, out call))
            {
                call.Action(self);
            }
        }
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            SceneEntity scene = input.GetEntity<SceneEntity>();
            scene.Print("SceneAct_OpenPanel OnStart");
            
            var opt = GetContext<Context>(input);
            opt.process = open_panel(scene);
            opt.status = CompStatus.RUNING;

        }
        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            Context opt = GetContext<Context>(input);
            // One `MoveNext` per update; the coroutine's body up to its first yield runs on the
            // first update, not in `OnStart`.
            if (opt.status == CompStatus.RUNING && opt.process != null)
            {
                if (!opt.process.MoveNext())
                {
                    // When the enumerator ends, the context drops it and reports completion from
                    // then on.
                    opt.process = null;
                    opt.status = CompStatus.COMPLETE;
                }
            }
            return opt.status.Get();
        }

    }
}
