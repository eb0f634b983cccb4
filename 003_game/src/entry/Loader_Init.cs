/*
 * Holds the startup steps run during login, each a GameTask or GameLoginTask whose Run coroutine
 * is advanced one frame at a time. The App variants push heavy reading or parsing onto
 * ThreadSystem worker threads and poll isDone each frame. The Web variants load the same data
 * through coroutines and AssetDB.loader requests. Steps share global state: AssetDB.instance,
 * LuaManager, XLang, PanelManager and, for login tasks, main, which holds the Lua state and the
 * preload bar asset.
 */
using UnityEngine;
using System.Collections;
using pure.net;
using pure.native;
using System;
using pure.utils.memory;
using pure.assetdb;
using pure.utils.task;
using pure.lang;
using System.Collections.Generic;
using ui = game.ui;
using pure.utils.debug;
using XLua;
using pure.refactor.serialize;
using game.mediator;
using pure.database;
using game.ui;
using game.mediator.setting;
using pure.database.tree;
using pure.lua;
using pure.cpp;

namespace game.entry {
	/// <summary>
	/// Waits one frame, then calls init on the Lua xlang module with the saved language setting, so
	/// xlang must be loadable by then.
	/// </summary>
	class LoginNode_InitLua : GameLoginTask {
        protected override IEnumerator Run() {
            yield return null;
            string lang = XLang.GetLangSetting();
            
            main.luaState
                .Require<LuaTable>("xlang")
                .Get<LuaFunction>("init")
                .Action(lang);
        }
    }
    class LoginNode_InitLuaFile : GameTask {
        protected override IEnumerator Run() {
            // LoadFile is an enumerator advanced one step per frame, spreading Lua file loading
            // across frames.
            var e = LuaManager.LoadFile();
            while(e.MoveNext()) {
                yield return null;
            } 
            isDone = true;
        }
    }
    #region InitShader
    /// <summary>
    /// Loads the shader bundle and keeps it loaded; with warmUp set it also loads every shader in
    /// it and registers each one in ShaderCollection.
    /// </summary>
    class LoginNode_InitShader : GameTask {
        internal bool warmUp;
        internal string file = "shader/shaders.ab";
        protected override IEnumerator Run() {
            var ab = AssetDB.instance
                .SelectOne<Asset_Bundle>(AssetType.Bundle,file);
            ab.keepForever = true;
            ab.Use();
            if(!ab.available) {
                // The load starts at once and the loop waits until the bundle reports available.
                ab.Load(startImmediatorly: true);
                while(!ab.available) {
                    yield return null;
                }
            }
            if(!warmUp) {
                isDone = true;
                yield break;
            }

            ShaderCollection.Clear();
            var bundle = ab.nativeBundle;
            var aysnc = bundle.LoadAllAssetsAsync<Shader>();
            while(!aysnc.isDone) {
                yield return null;
            }
            foreach(var obj in aysnc.allAssets) {
                var shader = obj as Shader;
                if(shader == null || ReferenceEquals(shader, null)) continue;
                // Registers the shader returned by Shader.Find for the same name, not the object
                // loaded from the bundle.
                ShaderCollection.Add(Shader.Find(shader.name));
            }
        }
        
    }
    #endregion
    #region InitBar
    class LoginNode_ShowBar : GameLoginTask {
        
        protected override IEnumerator Run() {
            // An existing bar on main is reused; otherwise the preload prefab is read, and if it
            // yields no instance the step ends without a bar.
            PreloadAsset asset = main.asset;
            if(asset == null) {
                asset = new PreloadAsset();
                var e = asset.Read("Assets/Res/Prelogin/Panel_SP/PreloadPanel.prefab");
                while(e.MoveNext()) {
                    yield return null;
                }
                if(!asset.instance) {
                    asset.Destroy();
                    yield break;
                }
                main.asset = asset;
            }
            var layer = CanvasManager.uiGroup.GetLayerByName("Top");
            GameObject obj = asset.instance;
            // Passing false keeps the prefab's local layout under the Top layer.
            obj.transform.SetParent(layer.transform,false);
            GameObjectUtils.SetActive(obj,true);
            var ua = obj.GetComponent<ui.UIAnimation_Dll>();
            if(ua) {
                // The show animation is played to its end before the step finishes.
                var e = ua.Play(ui.UIAnimation_Dll.Mode.Show);
                while(e.MoveNext()) yield return null;
            }
        }
    }
    class LoginNode_HideBar : GameLoginTask {
        protected override IEnumerator Run() {
            // Destroys the bar created by LoginNode_ShowBar and clears main.asset so a later show
            // reads it again.
            if(main.asset == null) yield break;
            main.asset.Destroy();
            main.asset = null;
        }
    }
    #endregion
    #region ConfigData
    class LoginNode_InitConfigDataApp : GameTask {
        protected override IEnumerator Run() {
            var file = entity.args.configData;
            // Loads the configuration ScriptableObject named in entity.args.configData with scene
            // lifetime.
            var loader = AssetUtils.Load<ScriptableObject>(file,AssetLife.SceneLife);
            while(!loader.isDone) {
                yield return null;
            }
            // Anything that is not a ConfigureData_Dll stops startup with an exception naming the
            // file.
            var cgf = loader.asset as ConfigureData_Dll;
            if(!cgf || cgf == null) {
                throw new Exception("ConfigData lost, file: "+file);
            }
            // Parsing runs on a worker thread. isDone is set from there and polled here each
            // frame; a parse that throws ends the task as an error.
            ThreadSystem.Run(()=> {
                try {
                    cgf.Init();
                    cgf.protoVer.Init();
                } catch(Exception e) {
                    errmsg = e.Message;
                    error = true;
                }
                isDone = true;
                
            });
            while(!isDone) yield return null;
        }
    }
    #endregion
    #region InitData
    class LoginNode_InitData : GameLoginTask {
        const float duration = 5;
        const string sub = "sub_0";
        const string lua = "Bar_InitData";
        protected override IEnumerator Run() {
            // The first frame is yielded before the Lua work starts.
            yield return null;
            using(new LuaTickerPause()) {
                // The bar named by sub and lua is kept and disposed when the using block ends.
                using(var bar = main.GetLuaBar(sub,lua).SetKeep(true)) {
                    bar.SetProgress(0,duration);
                    ThreadSystem.Run(run);
                    var start = Time.unscaledTime;
                    while(!isDone) {
                        // The bar cycles every five seconds while the worker runs; after 7 seconds
                        // Mathf.Repeat(7, 5) gives 2, shown as 2 of 5.
                        var value = Mathf.Repeat((Time.unscaledTime-start),duration);
                        bar.SetProgress(value,duration);
                        yield return null;
                    }
                    
                    
                }
            }
        }
        void run() {
            try {
                var script = LuaManager.Require<LuaTable>("DataInitor");
                if(script == null) {
                    throw new Exception("DataInitor.lua lost");
                }
                LuaFunction fun;
                if(!script.TryGet("init", out fun)) {
                    throw new Exception("DataInitor.init lost");
                }
                fun.Action();
                // dataReady is set only after DataInitor.init returns without throwing.
                DataManager.dataReady = true;
                script.Dispose();
            } catch(Exception e) {
                // A missing script or a failed init ends the task as an error.
                errmsg = e.Message;
                error = true;
            }
            // isDone is set on success and on failure so the polling loop in Run ends.
            isDone = true;
        }
    }
    #endregion
    #region lang
    class LoginNode_InitLangApp : GameTask {
        protected override IEnumerator Run() {
            // isDone is set after start returns, including when the language asset is missing, so
            // that case ends the task without an error flag.
            ThreadSystem.Run(()=> {
                start();
                isDone = true;
            });
            while(!isDone) yield return null;
        }
        static void start() {
            var lang = XLang.GetLangSetting();
            // lang is passed by ref and may come back as the fallback language that was actually
            // found.
            var asset = get_asset(ref lang);
            if(asset == null) {
                GlobalLogger.Error("Assets/Res/Lang/"+lang+"/data.bytes is lost");
                return;
            }
            // The language data is read only when the asset is not already available.
            if(!asset.available) {
                asset.lang = lang;
                asset.Read();
            }
            init_lualang();
        }
        static Asset_Lang get_asset(ref string lang) {
            string file = Asset_Lang.FileToID(XLang.GetUIFile(lang));
            var a = AssetDB.instance.SelectOne<Asset_Lang>(AssetType.Lang,file);
            if(a != null) return a; 
            // Falls back to zh_cn; for example a setting with no matching asset turns lang into
            // "zh_cn" and looks that asset up instead.
            lang = "zh_cn";
            file = Asset_Lang.FileToID(XLang.GetUIFile(lang));
            return AssetDB.instance.SelectOne<Asset_Lang>(AssetType.Lang,file);

        }
        static void init_lualang() {
            XLang.CallLang(LuaManager.luaState);
        }
    }

    class LoginNode_InitLangWeb : GameTask {
        static Asset_Lang get_asset(ref string lang) {
            string file = Asset_Lang.FileToID(XLang.GetUIFile(lang));
            var a = AssetDB.instance.SelectOne<Asset_Lang>(AssetType.Lang,file);
            if(a != null) return a; 
            lang = "zh_cn";
            file = Asset_Lang.FileToID(XLang.GetUIFile(lang));
            return AssetDB.instance.SelectOne<Asset_Lang>(AssetType.Lang,file);

        }

        protected override IEnumerator Run() {
            string lang = XLang.GetLangSetting();
            var asset = get_asset(ref lang);
            if(asset == null) yield break;
            // Fetches the raw bytes through the loader, unzips them and parses them under the
            // language actually found.
            var req = Req_Bytes.From(asset);
            req = AssetDB.loader.Load(req,true);
            while(!req.isDone) yield return null;
            if(req.error) yield break;
            asset.lang = lang;
            XLang.Parse(lang,req.asset.UnZip());
            // init lua lang tbs
            XLang.CallLang(LuaManager.luaState);
        }

        
    }
    #endregion 
    
    #region InitMachine
    class LoginNode_InitMachineApp : GameTask {
        
        protected override IEnumerator Run() {
            ThreadSystem.Run(start);
            while(!isDone) {
                yield return null;
            }
        }

        void start() {
            HashSet<Asset_Machine> assets = new HashSet<Asset_Machine>();
            // Collects machine assets, skipping any whose file path contains "login" in any letter
            // case; the HashSet drops duplicates.
            foreach(var a in AssetDB.instance.Sheet(AssetType.Machine)) {
                var m = a as Asset_Machine;
                if(m == null) continue;
                if(m.file.ToLower().Contains("login")) continue;
                assets.Add(m);
            }
            if(assets.Count == 0) {
                isDone = true;
                return;
            }
            int cnt = 0;
            foreach(var machine in assets) {
                machine.Read();
                // With 4 machines progress reads 0, 0.25, 0.5 and 0.75 as each read finishes.
                progress = (float)cnt/assets.Count;
                cnt++;
            }
            isDone = true;
        }
    }

    class LoginNode_InitMachineWeb : GameTask {
        protected override IEnumerator Run() {
            HashSet<Asset_Machine> assets = new HashSet<Asset_Machine>();
            foreach(var a in AssetDB.instance.Sheet(AssetType.Machine)) {
                var m = a as Asset_Machine;
                if(m == null) continue;
                if(m.file.ToLower().Contains("login")) continue;
                assets.Add(m);
            }
            if(assets.Count == 0) {
                yield break;
            }
            
            int cnt = 0;
            // Each machine loads as a coroutine advanced one step per frame, in set order.
            foreach(var machine in assets) {
                
                var e= machine.Load();
                while(e.MoveNext()) yield return null;
                progress = (float)cnt/assets.Count;
                cnt++;
            }
            isDone = true;
        }
    }

    #endregion
    #region InitMediator
    class LoginNode_InitMediatorApp : GameTask{
        const string FILE = "Assets/Res/Data/Output/Tree/PanelManager.bytes";
        Asset_Tree _asset;
        protected override IEnumerator Run() {
            string fileid = Asset_Tree.FileToID(FILE);
            _asset = AssetDB.instance.SelectOne<Asset_Tree>(AssetType.Tree,fileid);
            if(_asset == null) {
                errmsg = "panel tree "+fileid + " lost";
                error = true;
                isDone = true;
                yield break;
            }
            // PanelManager is cleared on the main thread before the worker starts parsing into it.
            PanelManager.Clear();
            ThreadSystem.Run(start);
            while(!isDone) {
                yield return null;
            }
        }
        void start() {
            // The tree is read only when not already done; a parse error ends the task with the
            // asset id in the message.
            if(!_asset.isDone) {
                _asset.Read();
            }
            if(_asset.error) {
                errmsg = _asset.id +" parse error";
                error = true;
                isDone = true;
                return;
            }
            foreach(var tree in _asset.GetTrees()) {
                var root = tree as PanelSetting_Root;
                // Only roots of type PanelSetting_Root are parsed into PanelManager; other trees
                // are ignored.
                if(root != null) PanelManager.ParseRoot(root);
            }
            // The tree asset is released once its panels have been parsed.
            _asset.Destory();
            isDone = true;
        }
    }

    class LoginNode_InitMediatorWeb : GameTask{
        const string FILE = "Assets/Res/Data/Output/Tree/PanelManager.bytes";
        Asset_Tree _asset;
        protected override IEnumerator Run() {
            string fileid = Asset_Tree.FileToID(FILE);
            _asset = AssetDB.instance.SelectOne<Asset_Tree>(AssetType.Tree,fileid);
            if(_asset == null) {
                errmsg = "panel tree "+fileid + " lost";
                error = true;
                isDone = true;
                yield break;
            }
            PanelManager.Clear();
            {
                // Same flow as the App variant, but the tree loads as a coroutine on the main
                // thread.
                var e  = _asset.Load();
                while(e.MoveNext()) yield return null;
            }
            foreach(var tree in _asset.GetTrees()) {
                var root = tree as PanelSetting_Root;
                if(root != null) PanelManager.ParseRoot(root);
            }
            _asset.Destory();
            isDone = true;
        }
        
    }
    #endregion
    #region InitSensitive
    class LoginNode_InitSensitiveApp : GameTask {
        protected override IEnumerator Run() {
            ThreadSystem.Run(start);
            while(!isDone) yield return null;
        }
        void start() {
            string lang = XLang.GetLangSetting();
            // Any language whose name contains "zh" uses the zh_cn word list.
            if(lang.ToLower().Contains("zh")) lang = "zh_cn";
            
            // Loads the file path directly on a worker thread, whereas the Web variant fetches the
            // bytes first.
            CppSensitive.Load(XLang.GetSenstivieFile(lang),true);
            isDone = true;
        }
    }

    
    class LoginNode_InitSensitiveWeb : GameTask {
        protected override IEnumerator Run() {
            string lang = XLang.GetLangSetting();
            if(lang.ToLower().Contains("zh")) lang = "zh_cn";
            string file = Asset_Lang.FileToID(XLang.GetSenstivieFile(lang));
            var a = AssetDB.instance.SelectOne<Asset_Lang>(AssetType.Lang,file);
            if(a == null) yield break;

            // Fetches the word list bytes through the loader and hands them to CppSensitive.
            var req = Req_Bytes.From(a);
            req = AssetDB.loader.Load(req,true);
            while(!req.isDone) yield return null;
            if(req.error) yield break;
            
            CppSensitive.Load(req.asset,true);
            isDone = true;
        }
    }
    #endregion
    #region InitStyle
    class LoginNode_InitStyle : GameTask {
        const string file = "prefab/ui/style.ab";
        const string sub = "sub_0";
        const string lua = "Bar_InitStyle";
        protected override IEnumerator Run() {
            yield return null;
        }
    }
    #endregion
    #region InitTree
    class LoginNode_InitTreeWeb : GameTask {
        protected override IEnumerator Run() {
            // Loads every tree asset not stored in a packed file, one at a time; progress is the
            // index over the count, so the 3rd of 4 trees reports 0.5 while it loads.
            var trees = AssetDB.instance.Sheet(AssetType.Tree).ToArray<Asset_Tree>();
            for(int i = 0 ; i < trees.Length ; i++) {
                var tree = trees[i];
                if(tree.isPackedFile)continue;
                var e = tree.Load();
                while(e.MoveNext()) {
                    this.progress = (float)i/trees.Length;
                    yield return null;
                }
            }
            isDone = true;
        }
    }
    class LoginNode_InitTreeApp : GameTask {
        protected override IEnumerator Run() {
            ThreadSystem.Run(start);
            while(!isDone) yield return null;
        }

        void start() {
            var trees = AssetDB.instance.Sheet(AssetType.Tree).ToArray<Asset_Tree>();
            for(int i = 0 ; i < trees.Length ; i++) {
                var tree = trees[i];
                if(tree.isPackedFile)continue;
                // On the worker thread trees that are packed or already available are skipped, the
                // rest are read in order.
                if(tree.available) continue;
                    tree.Read();
                    this.progress = (float)i/trees.Length;
                    
                
            }
            isDone = true;
        }
    }
    #endregion
}
