/*
 * Runs one login pass. GameLogin.Start creates a Lua environment and registers itself as
 * AppCenter.entity.login, so GameLoginTask subclasses can reach it through main. It then runs the
 * login task tree from EntryFactory one indent deeper and copies that tree's error state. Finally
 * it unregisters and disposes the Lua environment. GetLuaBar picks which login bar to show from
 * the preloaded asset.
 */
using pure.assetdb;
using pure.lua;
using pure.utils.debug;
using pure.utils.json;
using pure.utils.memory;
using pure.utils.task;
using game.central;
using game.entry.mark;
using game.mediator;
using game.mono.mono;
using game.ui;
using UnityEngine;
using LuaManager = pure.lua.LuaManager;

namespace game.entry
{
    public class GameLogin : ITreeTask
    {
        internal bool reload;
        internal JsonNode args;
        internal PreloadAsset asset;

        internal XLua.LuaEnv luaState;

        /// <summary>
        /// With no instantiated asset, the no-op bar is returned. Otherwise the asset is activated
        /// and, when a Lua module name is given and loads as ILuaBar, a Lua-driven bar is built. An
        /// empty name or a failing require falls back to the simple bar.
        /// </summary>
        internal ILoginBar GetLuaBar(string sub,string lua)
        {
            if (asset == null || !asset.instance)
            {
                return new LoginBar_None();
            }

            GameObjectUtils.SetActive(asset.instance, true);
            if (!string.IsNullOrEmpty(lua))
            {
                lua = LuaManager.GetLuaKey(lua);
                ILuaBar luaBar;
                try
                {
                    luaBar = luaState.Require<ILuaBar>(lua);
                    return new LoginBar_XLua(asset.instance,sub,luaBar);
                }
                catch (System.Exception)
                {
                }
            }
            return new LoginBar_Simple(asset.instance,sub);
        }

        public int indent { get; set; }

        internal bool error { get; private set; }
        internal string errmsg { get; private set; }

        public System.Collections.IEnumerator Start()
        {
            luaState = LuaManager.Initialize(new XLua.LuaEnv());
            using (new EntryPrint(this))
            {
                var entity = AppCenter.entity;
                entity.login = this;
                var starter = EntryFactory.GetLoginTask();
                // The task tree is built one level below this login, so its steps are indented
                // under it in the monitor output.
                var tProto = starter.GetTask(indent+1);
                var s = tProto.Execute();
                while (s.MoveNext()) yield return null;
                error = tProto.error;
                errmsg = tProto.errmsg;
                if (error)
                {
                    // An empty error message is logged as "<unknown>".
                    GlobalLogger.Error(string.IsNullOrEmpty(errmsg)? "<unknown>" : errmsg);
                }
                entity.login = null;
            }
            // Disposed only after the task tree and the monitor scope have finished, so GetLuaBar
            // can use the environment for the whole run.
            luaState.Dispose();
        }
        
    }

    internal abstract class GameLoginTask : GameTask
    {
        /// <summary>
        /// Valid only while a GameLogin is running; outside a run, entity.login is null.
        /// </summary>
        internal GameLogin main => entity.login;
    }
}
