/*
 * Drives a hot-update switch to a new resource version as one coroutine. Rotate creates a Lua
 * environment, then runs seven AppRotateTask steps in a fixed order, each sharing this object as
 * ctx. The steps pass data through its fields: ShowBar fills asset, which GetLuaBar turns into a
 * progress bar. CheckAsset fills loadAssets, rotateAssets and nextDB from the bundle.ver that
 * LoadDB fetched, and LoadAsset and Final consume them. The first failing step stops the chain,
 * and its message is copied onto error and errmsg.
 */
using pure.assetdb;
using pure.lua;
using System;
using System.Collections;
using System.Collections.Generic;
using XLua;

namespace game.entry
{
    //
    // 热更资源
    //
    class AppEntryRotator
    {
        public AppEntryRotator(VersionData v)
        {
            this.to = v;
        }

        internal VersionData to;
        internal AssetDB nextDB;
        internal List<IFileAsset> loadAssets, rotateAssets;
        internal PreloadAsset asset;
        internal LuaEnv luaState;

        public bool error { get; private set; }
        public string errmsg { get; private set; }

        /// <summary>
        /// Chooses the bar in three ways. With no live preload instance it returns LoginBar_None.
        /// With a Lua module name it tries a Lua-driven bar, and falls back to LoginBar_Simple if
        /// Require or the constructor throws. With no name it uses LoginBar_Simple directly.
        /// </summary>
        internal ILoginBar GetLuaBar(string sub, string lua)
        {
            if (this.asset == null || !this.asset.instance)
            {
                return new LoginBar_None();
            }
            pure.utils.memory.GameObjectUtils.SetActive(this.asset.instance, true);

            mediator.ILuaBar luaBar; ILoginBar bar;
            if (!string.IsNullOrEmpty(lua))
            {
                lua = LuaManager.GetLuaKey(lua);
                try
                {
                    luaBar = this.luaState.Require<mediator.ILuaBar>(lua, "chunk");
                    bar = new LoginBar_XLua(this.asset.instance, sub, luaBar);
                }
                catch (Exception)
                {
                    bar = new LoginBar_Simple(this.asset.instance, sub);
                }
            }
            else
            {
                bar = new LoginBar_Simple(this.asset.instance, sub);
            }
            return bar;
        }

        /// <summary>
        /// Order matters here. Init needs luaState, which Rotate creates before running these
        /// steps, and ShowBar must come before any GetLuaBar call. LoadDB writes the file that
        /// CheckAsset reads, and LoadAsset and Final read what CheckAsset stored.
        /// </summary>
        private System.Collections.Generic.IEnumerable<GameTask> get_task()
        {
            return new GameTask[]
            {
                new AppRotate_CleanUp{ ctx = this },
                new AppRotate_Init{ ctx = this },
                new AppRotate_ShowBar{ ctx = this },
                new AppRotate_LoadDB{ ctx = this },
                new AppRotate_CheckAsset{ ctx = this },
                new AppRotate_LoadAsset{ ctx = this},
                new AppRotate_Final{ ctx = this },
            };
        }

        public IEnumerator Rotate()
        {
            // Without hot-load support nothing is switched, and none of the cleanup below runs.
            if (!AssetUtils.isHotloadSupported)
            {
                yield break;
            }
            this.luaState = LuaManager.Initialize(new LuaEnv());

            using (new EntryPrint(this))
            {
                var tasks = this.get_task();
                for (IEnumerator e = run_task(tasks); e.MoveNext();)
                {
                    yield return e.Current;
                }
                // On failure the coroutine logs once and then yields forever. The caller never
                // resumes, and the Lua state and bar are left as they are.
                if (this.error)
                {
                    UnityEngine.Debug.LogError("rotate error: " + errmsg);
                    while (true)
                    {
                        yield return null;
                    }
                }
            }
            // Reached only on success: it releases the Lua environment and the bar prefab, then
            // empties both object pools.
            this.luaState.Dispose();
            if (this.asset != null)
            {
                this.asset.Destroy();
                this.asset = null;
            }
            pure.utils.memory.GameObjectPool.ClearPool(pure.utils.memory.LifeMode.SceneLife);
            pure.utils.memory.GameObjectPool.ClearPool(pure.utils.memory.LifeMode.LongLife);
        }

        private IEnumerator run_task(IEnumerable<GameTask> tasks)
        {
            foreach (GameTask t in tasks)
            {
                // Each step runs to completion before the next one starts, and its yields reach
                // the caller as single null frames.
                t.indent = indent + 1;
                for (IEnumerator e = t.Execute(); e.MoveNext();)
                {
                    yield return null;
                }
                if (t.error)
                {
                    this.error = true;
                    this.errmsg = t.errmsg;
                    break;
                }
            }
        }

        public int indent { get; set; }
    }

    //
    // 资源热更 task
    //
    abstract class AppRotateTask : GameTask
    {
        internal AppEntryRotator ctx;
    }
}
