/*
 * Switches the running web build to another version. Rotate creates a fresh Lua environment, runs
 * cleanup, Lua init, the preload bar, the version-file load and the final step in that order, and
 * stops at the first task that reports an error. On success it disposes the Lua environment,
 * destroys the bar and clears the scene and long-life object pools. The tasks share state through
 * ctx: the target version, the bar asset and the Lua state.
 */
using game.mediator;
using pure.assetdb;
using pure.database;
using pure.lang;
using pure.lua;
using pure.net;
using pure.refactor.serialize;
using pure.utils.memory;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XLua;

namespace game.entry {
    public class WebEntryRotator {
        public int indent { get;set; }
        /// <summary>
        /// Target version; it becomes GameHotConst.current in the final task.
        /// </summary>
        internal VersionData to;
        internal PreloadAsset asset;
        internal LuaEnv luaState;
        public bool error { get; private set; }
        public string errmsg { get; private set; }
        
        public WebEntryRotator(VersionData v) {
            to = v;
        }

        /// <summary>
        /// Without a bar instance a LoginBar_None is returned; with no Lua name, or when requiring
        /// the Lua module throws, a LoginBar_Simple is used instead.
        /// </summary>
        internal ILoginBar GetLuaBar(string sub, string lua) {
            if(this.asset == null || !this.asset.instance) return new LoginBar_None();
            GameObjectUtils.SetActive(this.asset.instance,true);
            ILoginBar iBar; ILuaBar bar;
            if(!string.IsNullOrEmpty(lua)) {
                lua = LuaManager.GetLuaKey(lua);
                try {
                    bar = luaState.Require<ILuaBar>(lua);
                    iBar = new LoginBar_XLua(this.asset.instance,sub,bar);
                }
                catch(Exception ) {
                    iBar = new LoginBar_Simple(this.asset.instance,sub);
                }
            }
            else {
                return new LoginBar_Simple(this.asset.instance,sub);
            }
            return iBar;
        }
        /// <summary>
        /// Tasks run strictly in this order; the final task sets the current version only after
        /// every earlier one has finished without error.
        /// </summary>
        IEnumerable<GameTask> get_task() {
            return new GameTask[] {
                new WebRotate_CleanUp() {ctx = this},
                new WebRotate_Init() {ctx=this },
                new WebRotate_ShowBar() {ctx =this },
                new WebRotate_LoadDB() {ctx =this},
                new WebRotate_Final() {ctx =this },
            };
        }
        public IEnumerator Rotate() {
            luaState = LuaManager.Initialize(new LuaEnv());
            using(new EntryPrint(this)) {
                var tasks = get_task();
                var run = run_task(tasks);
                while(run.MoveNext()) {
                    yield return null;
                }
                // On error the message is logged and the coroutine then yields every frame, so the
                // cleanup below is not reached.
                if(error) {
                    Debug.LogError("rotate error: "+errmsg);
                    while(true) yield return null;
                    
                }
            }
            // Disposed here, after all tasks, because the tasks use ctx.luaState while they run.
            luaState.Dispose();
            if(this.asset != null) {
                this.asset.Destroy();
                this.asset = null;
            }
            GameObjectPool.ClearPool(pure.utils.memory.LifeMode.SceneLife);
            GameObjectPool.ClearPool(pure.utils.memory.LifeMode.LongLife);
            
            
        }

        IEnumerator run_task(IEnumerable<GameTask> tasks) {
            foreach(var t in tasks) {
                // Child tasks are nested one level deeper than the rotator.
                t.indent = indent+1;
                var run = t.Execute();
                while(run.MoveNext() ) {
                    yield return null;
                }
                // The first failing task's message is copied and the remaining tasks are skipped.
                if(t.error) {
                    error= true;
                    errmsg = t.errmsg;
                    break;
                }
            }
        }
    }

    abstract class WebRotateTask : GameTask {
        internal WebEntryRotator ctx;
    }

    class WebRotate_CleanUp : WebRotateTask {
        
        protected  override IEnumerator Run() {
            // Waits until no asset is loading before destroying the entrance object, pools and
            // database assets.
            while(Asset.loadingCount>0) {
                yield return null;
            }
            if(entity.entrance) {
                GameObject.DestroyImmediate(entity.entrance);
                entity.entrance = null;
            }
            AssetUtils.ResetAddressBook();
            PanelManager.Clear();
            game.ui.LogManager.ClearPool();
            GameObjectPool.ClearPool(pure.utils.memory.LifeMode.SceneLife);
            GameObjectPool.ClearPool(pure.utils.memory.LifeMode.LongLife);
            ShaderCollection.Clear();
            AssetDB.instance.DestoryAssets();
            {
                var e = unload();
                while(e.MoveNext())
                    yield return null;
            }
            isDone = true;
        }
        static IEnumerator unload() {
            // The flag is raised only while UnloadUnusedAssets runs, then runtime objects are
            // destroyed.
            MemoryResourcePrint.unloading=true;
            var opt = Resources.UnloadUnusedAssets();
            while(!opt.isDone)
                yield return null;
            MemoryResourcePrint.unloading=false;
            RuntimeObject.Destory();
        }
    }

    class WebRotate_Final : WebRotateTask {
        protected  override IEnumerator Run() {
            // After one frame, Lua garbage and .NET garbage and finalizers are collected before
            // the new version is set.
            yield return null;
            LuaManager.GC();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            final_step();
        }
        void final_step() {
            GameHotConst.current = ctx.to;
        }
    }

    class WebRotate_Init : WebRotateTask {
        protected  override IEnumerator Run() {
            yield return null;
            
            var e = LuaManager.LoadFile();
            while(e.MoveNext()) {
                yield return null;
            }
            string lang = XLang.GetLangSetting();
            ctx.luaState
                .Require<LuaTable>("xlang")
                .Get<LuaFunction>("init")
                .Action(lang);
        }
    }

    class WebRotate_LoadDB : WebRotateTask {
        protected  override IEnumerator Run() {
            // use bundle.ver to check database change
            var df = ctx.to.directory + "/bundle.ver";
            var req = new Req_Bytes() {
                url = RemoteAssetSite.ResourceRoot +"/"+df,
                fileSize = 1000,
                mode = LoadMode.LoadCache
            };
            var store = req.storage = RemoteAssetSite.GetStorage();
            if(store != null) {
                // The storage is tagged with the target version and an object name derived from
                // the file path.
                store
                    .SetVersion(ctx.to.version)
                    .SetName(RemoteAssetSite.ObjectName(df));
            }
            req = AssetDB.loader.Load(req,true);
            while(!req.isDone) {
                float total = req.totalValue;
                if(total <= 0) total = 100;
                this.progress = req.currentValue / total;
                yield return null;
            }
            if(req.error) {
                this.error = true;
                // A failed load records the error naming the target version, then yields every
                // frame, so the rotation stays on this step.
                this.errmsg = string.Format("load bundle {0} fail",ctx.to);
                while(true) yield return null;
            }
        }
        
    }
    class WebRotate_ShowBar : WebRotateTask {
        
        
        protected  override IEnumerator Run() {
            
            var asset = new PreloadAsset();
            var e = asset.Read("Assets/Res/Prelogin/Panel_SP/PreloadPanel.prefab");
            while(e.MoveNext()) {
                yield return null;
            }
            if(!asset.instance) {
                asset.Destroy();
                yield break;
            }
            // Stored on ctx so GetLuaBar can use it and Rotate can destroy it at the end.
            ctx.asset = asset;
            var layer = CanvasManager.uiGroup.GetLayerByName("Top");
            GameObject obj = asset.instance;
            // Renamed so the rotation bar can be told apart from the login preload bar.
            obj.name = "version_rotate_bar";
            obj.transform.SetParent(layer.transform,false);
            GameObjectUtils.SetActive(obj,true);
            var ua = obj.GetComponent<ui.UIAnimation_Dll>();
            if(ua) {
                e = ua.Play(ui.UIAnimation_Dll.Mode.Show);
                while(e.MoveNext()) yield return null;
            }
        }
    }

}
