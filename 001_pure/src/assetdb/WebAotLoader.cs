/*
 * Startup sequence for a build that fetches its asset database over the network before loading
 * hotfix code. WebAotLoader.Start starts NativeManager and steps seven tasks in a fixed order,
 * each a coroutine that reads and writes fields on the shared loader. The order is SDK info, then
 * the config whose URL it holds, then the remote version, then bundle.ver decoded into a new
 * global AssetDB. After that come an optional loading bar instantiated through that database, then
 * hotfix assemblies and metadata downloaded through it. Each step depends on fields or the AssetDB
 * instance produced by an earlier one, so the order must not change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using pure.net;
using pure.cpp;
using pure.ui;
using pure.utils.debug;
using pure.utils.memory;
using pure.native;
using pure.utils.json;

namespace pure.assetdb
{
    public class WebAotLoader : IAotLoader
    {

        /// <summary>
        /// Progress widget found in the loading-bar prefab; it is null when no prefab is configured
        /// or no component is found, and run_task then skips progress updates.
        /// </summary>
        internal pure.ui.IValueField<float> bar;
        /// <summary>
        /// Prefab asset selected by WebAot_LoaderBar and kept so cleanup can release it.
        /// </summary>
        internal Asset_Prefab asset;
        /// <summary>
        /// Instantiated loading-bar object, destroyed in cleanup.
        /// </summary>
        internal GameObject go;
        internal VersionData version;
        internal pure.utils.json.JsonNode sdkInfo;


        /// <summary>
        /// Setters are public for the host, while getters are internal so the tasks can read them.
        /// </summary>
        public AotLoaderSetting loaderBar { internal get; set; }
        public GameObject root { internal get; set; }
        public string[] assemblies { internal get; set; }
        public string[] metadatas { internal get; set; }
        public UpLoadHotfixMetaCallback metaUploader { internal get; set; }
        
        public IEnumerator Start()
        {
            NativeManager.Start();

            var e = run_task(new WebAotTask[]{
                new WebAot_Sdk(),
                new WebAot_LoadConfig(),
                new WebAot_LoadVersion(),
                new WebAot_LoadAssetDB(),
                new WebAot_LoaderBar(),
                new WebAot_LoadHotfix(),
                new WebAot_LoadMeta()
            });
            while (e.MoveNext()) {
                yield return null;
            }
            // Reached only if every task ends without error; a failing task stalls run_task, so
            // the bar stays on screen.
            cleanup();
        }
        void cleanup()
        {
            // Unity's bool conversion also skips an object that was already destroyed.
            if(go)
                GameObject.DestroyImmediate(go);

            if (asset != null) {
                // Released with SceneLife, the same life the prefab was loaded with in
                // WebAot_LoaderBar.
                asset.ReleaseAsset(AssetLife.SceneLife);
            }
        }
        IEnumerator run_task(System.Collections.Generic.IReadOnlyList<WebAotTask> tasks)
        {
            for (int i = 0; i < tasks.Count; i++) {
                WebAotTask t = tasks[i];
                // entity is assigned just before the task starts, so a task can use the loader
                // only from Start.
                t.entity = this;
                // BreakStep.Pause is stepped to completion before each task, labelled with the
                // task's class name.
                var ie = BreakStep.Pause("Before " + t.GetType().Name);
                while(ie.MoveNext())
                    yield return null;
                ie = t.Start();
                while(ie.MoveNext()){
                    // The bar shows the running task's own progress, so it starts over for each
                    // task; tasks that never assign progress leave it at 0.
                    if(bar != null)
                        bar.SetValue(t.progress);
                    yield return null;
                }
                // Only the error flag is checked, and only after the task's coroutine ends; on
                // error the loader yields forever, so later tasks and cleanup never run.
                if(t.error){
                    GlobalLogger.Error($"{t} error: {t.errmsg}");
                    while(true)
                        yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Base for one boot step: run_task sets entity, steps Start, reads progress during it, and
    /// reads error and errmsg after it.
    /// </summary>
    public abstract class WebAotTask
    {
        internal abstract IEnumerator Start();
        protected internal float progress { get; protected set; }
        protected internal bool isDone { get; protected set; }
        protected internal bool error { get; protected set; }
        protected internal string errmsg { get; protected set; }
        internal WebAotLoader entity;
    }

    class WebAot_LoadConfig : WebAotTask
    {
        internal override IEnumerator Start()
        {
            // sdkInfo was stored by WebAot_Sdk, which runs first.
            var url = (string)entity.sdkInfo["configURL"];
            var req = request_config(url);
            while(!req.isDone)
            {
                var total = req.totalValue;
                // An unknown size (total <= 0) is replaced by 100, so currentValue 40 then gives
                // 0.4.
                if (total <= 0) {
                    total = 100;
                }
                progress = req.currentValue / total;
                yield return null;
            }
            // isDone marks the end of the request whether or not it failed.
            isDone = true;

            if(req.error){
                error = true;
                errmsg = "load config fail";
                UnityEngine.Debug.LogError(errmsg);
                // error is set, but the coroutine never ends, so run_task stays in its inner loop
                // and never logs errmsg.
                while(true){
                    yield return null;
                }
            }
            
            // The config is stored in NativeManager.configInfo and passed to
            // RemoteAssetSite.ParseConfigInfo in one statement.
            RemoteAssetSite.ParseConfigInfo(NativeManager.configInfo = req.asset);
        }

        static Req_Json request_config(string url)
        {
            var ast = new Req_Json() {
                url = url, method = HttpMethod.Get
            };

            // Storage is optional; when present, it is named after the URL.
            if ((ast.storage = RemoteAssetSite.GetStorage()) != null) {
                ast.storage.SetName(RemoteAssetSite.UriToFileName(ast.url));
            }
            ast = AssetDB.loader.Load(ast, true);
            return ast;
        }
    }
    class WebAot_LoaderBar : WebAotTask
    {
        internal override IEnumerator Start()
        {
            var prefabName = entity.loaderBar.prefab;
            // With no prefab name there is no loading bar, and bar, go and asset stay null.
            if (string.IsNullOrEmpty(prefabName)) {
                yield break;
            }
            PrefabLoader loader = new PrefabLoader() ;
            var e = loader.Load(prefabName, AssetLife.SceneLife);
            while (e.MoveNext()) {
                yield return null;
            }
            // A failed prefab load is not an error; boot continues without a bar.
            if (!loader.prefab) {
                yield break;
            }
            entity.go = GameObject.Instantiate(loader.prefab);
            // loaderBar.bar is a child path under the prefab root, and a missing child leaves bar
            // null; without a path, the component is taken from the root.
            if (!string.IsNullOrEmpty(entity.loaderBar.bar)) {
                var barGo = entity.go.transform.Find(entity.loaderBar.bar);
                entity.bar = barGo ? barGo.GetComponent<IValueField<float>>() : null;
            }
            else {
                entity.bar = entity.go.transform.GetComponent<IValueField<float>>();
            }
            // Passing false keeps the prefab's local position, rotation and scale under root.
            entity.go.transform.SetParent(entity.root.transform, false);
            // Selected by the same name so cleanup can release the prefab.
            entity.asset = AssetDB.instance.Sheet(AssetType.Prefab).SelectOne<Asset_Prefab>(prefabName);
            GameObjectUtils.SetActive(entity.go, true);


        }
    }
    class WebAot_LoadHotfix : WebAotTask
    {
        /// <summary>
        /// Downloaded bytes keyed by assembly name; a repeated name in entity.assemblies makes
        /// Dictionary.Add throw.
        /// </summary>
        readonly Dictionary<string, byte[]> _buffers = new Dictionary<string, byte[]>();

        internal override IEnumerator Start()
        {
            {
                // Every buffer is downloaded before any assembly is loaded, so a download failure
                // leaves HotfixDll.hotAssemblies untouched.
                var e = load_buffer();
                while (e.MoveNext()) {
                    yield return null;
                }
                e = load_hotfix();
                while (e.MoveNext()) {
                    yield return null;
                }

            }
            // The buffers are dropped once the assemblies are loaded.
            _buffers.Clear();
            yield return null;
        }

        IEnumerator load_buffer()
        {
            var sheet = AssetDB.instance.Sheet(AssetType.Hotfix);

            foreach(var asm in entity.assemblies)
            {   
                // Each assembly name maps to asset id asm/hotfix/<name>.bytes in the Hotfix sheet;
                // for example, Game gives asm/hotfix/Game.bytes.
                var asset_id = "asm/hotfix/" + asm + ".bytes";
                var asset = sheet.SelectOne<Asset_Hotfix>(asset_id);
                // A name missing from the sheet logs every id the sheet holds, then stalls the
                // boot for good.
                if(asset == null){
                    var b = new System.Text.StringBuilder();
                    b.AppendLine($"{asm} is not hotfix dll");
                    b.AppendLine("sheet contains:");
                    foreach (var at in sheet) {
                        b.AppendLine("\t-" + at.id);
                    }
                    UnityEngine.Debug.LogError(b.ToString());
                    while(true)
                        yield return null;
                }
                var e = BreakStep.Pause("load_assembly " + asm);
                while (e.MoveNext()) {
                    yield return null;
                }
                // The request is built from the sheet entry rather than from a URL.
                var req = Req_Bytes.From(asset);
                req = AssetDB.loader.Load(req, true);
                while (!req.isDone) {
                    yield return null;
                }

                // A download error also stalls instead of setting error.
                if(req.error){
                    UnityEngine.Debug.LogError("load hotfix " + asm + " fail");
                    while(true)
                        yield return null;
                }

                _buffers.Add(asm, req.asset);
            } 
        }
        IEnumerator load_hotfix()
        {
            yield return null;
            foreach (var asm in entity.assemblies) {
                // Assemblies are loaded and appended in entity.assemblies order.
                var assembly = System.Reflection.Assembly.Load(_buffers[asm]);
                HotfixDll.hotAssemblies.Add(assembly);
            }
        }
    }
    class WebAot_LoadMeta : WebAotTask
    {
        /// <summary>
        /// Metadata bytes keyed by the name as listed in entity.metadatas, not by asset id.
        /// </summary>
        readonly Dictionary<string, byte[]> _buffers = new Dictionary<string, byte[]>();

        internal override IEnumerator Start()
        {
            {
                var e = load_meta();
                while (e.MoveNext()) {
                    yield return null;
                }
            }

            // Upload starts only after every metadata file has downloaded; only zero results are
            // recorded, and nonzero ones are ignored.
            var cb = entity.metaUploader;
            foreach (var asm in entity.metadatas) {
                var buf = _buffers[asm];
                var name = get_meta_name(asm);
                var ret = cb(buf, name);
                if (ret == 0) {
                    HotfixDll.hotMetaUploaded.Add(name);
                }
            }
        }

        IEnumerator load_meta()
        {
            var sheet = AssetDB.instance.Sheet(AssetType.Hotfix);

            foreach(var asm in entity.metadatas)
            {   
                var name = get_meta_name(asm);
                // Metadata lives in the same Hotfix sheet as the assemblies, under asm/metadata/.
                var asset = sheet.SelectOne<Asset_Hotfix>(name);
                if(asset == null){
                    UnityEngine.Debug.LogError($"{asm} is not hotfix dll");
                    while(true)
                        yield return null;
                }
                var e = BreakStep.Pause("load_assembly " + asm);
                while (e.MoveNext()) {
                    yield return null;
                }
                var req = Req_Bytes.From(asset);
                req = AssetDB.loader.Load(req, true);
                while (!req.isDone) {
                    yield return null;
                }

                if(req.error){
                    UnityEngine.Debug.LogError("load hotfix " + asm + " fail");
                    while(true)
                        yield return null;
                }
                _buffers.Add(asm, req.asset);
            } 
        }
        static string get_meta_name(string n)
        {
            if (n.EndsWith(".dll")) {
                n = n.Substring(0, n.Length - 4);
            }
            return "asm/metadata/" + n + ".bytes";  
        }
    }
    class WebAot_LoadVersion : WebAotTask
    {
        internal override IEnumerator Start()
        {
            var loader = new VersionLoader();
            var e = loader.Load();
            while(e.MoveNext())
            {
                progress = loader.progress;
                yield return null;
            }
            isDone = true;

            // A version failure sets error, so run_task logs errmsg and halts before bundle.ver is
            // requested.
            if(loader.error){
                error = true;
                errmsg = loader.errmsg;
                yield break;
            }

            // WebAot_LoadAssetDB builds the bundle.ver path and storage version from this value.
            entity.version = loader.version;
        }
    }
    class WebAot_LoadAssetDB : WebAotTask
    {
        internal override IEnumerator Start()
        {
            // The asset list sits under the version's directory; a directory of v12 gives
            // v12/bundle.ver, fetched from ResourceRoot/v12/bundle.ver.
            var file = entity.version.directory + "/bundle.ver";
            var req = new Req_Bytes(){
                url = RemoteAssetSite.ResourceRoot + "/" + file,
                mode = LoadMode.LoadCache,
                fileSize = 1000,
            };
            // The storage entry is keyed by version and object name, set through the chained
            // setters.
            if((req.storage = RemoteAssetSite.GetStorage()) != null){
                req.storage.
                    SetVersion(entity.version.version).
                    SetName(RemoteAssetSite.ObjectName(file));
            }
            req = AssetDB.loader.Load(req, true);
            while(!req.isDone)
            {
                var total = req.totalValue;
                if(total <= 0){
                    total = 100;
                }
                progress = req.currentValue / total;
                yield return null;
            }
            isDone = true;

            // Unlike the config task, this failure sets error and ends, letting run_task log
            // errmsg and halt.
            if(req.error){
                errmsg = "remote bundle.ver download error";
                error = true;
                yield break;
            }

            // A fresh database is filled from the downloaded bytes and only then installed as
            // AssetDB.instance, which the later tasks read.
            var db = new AssetDB();
            db.SetVersion(entity.version);
            new AssetDBDecoder(db).Decode(req.asset);
            AssetDB.SetInstance(db);
        }
    }
    class WebAot_Sdk : WebAotTask
    {
        internal override IEnumerator Start()
        {
            var form = new NativeForm_Prelogin();
            NativeManager.Send(form);
            while(!form.isDone)
                yield return null;
            
            var response = form.response;
            // A null response stalls the boot without setting error, so run_task logs nothing.
            if(response == null){
                UnityEngine.Debug.LogError("get sdk info fail");
                while(true)
                    yield return null;
            }
            entity.sdkInfo = response;

        }
    }
}
