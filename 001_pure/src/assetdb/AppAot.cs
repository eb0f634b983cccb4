/*
 * Boot tasks that each run as a coroutine over a shared entity. One asks the native side for SDK
 * info, and one downloads the config whose URL comes from that info. One compares remote and local
 * versions, and two read hotfix assemblies and AOT metadata blobs from either a hash-suffixed
 * persistent cache or streaming assets. Results pass between tasks only through entity fields, so
 * the SDK step must finish before the config step, and the version step needs entity.localVer
 * already set. A failure either sets error and errmsg, throws, or leaves the coroutine yielding
 * forever so the sequence cannot advance.
 */
using System.Collections;
using pure.cpp;
using pure.native;
using pure.net;
using pure.utils.fileTools;
using pure.utils.json;

namespace pure.assetdb
{

internal class AppAot_LoadConfig : AppAotTask
{
    internal override IEnumerator Start()
    {
        // configURL comes from the SDK response stored in entity.sdkInfo, so this task depends on
        // AppAot_Sdk having completed.
        var url = (string)entity.sdkInfo["configURL"];
        var req = request_config(url);
        while(!req.isDone)
        {
            var total = req.totalValue;
            // A request that does not yet know its size reports total <= 0, and 100 is used
            // instead; for example, currentValue 30 with an unknown total gives 0.3.
            if(total <= 0){
                total = 100;
            }
            progress = req.currentValue / total;
            yield return null;
        }
        // isDone is set before the error check, so it means the request ended, not that it
        // succeeded.
        isDone = true;

        if(req.error){
            error = true;
            errmsg = "load config fail";
            UnityEngine.Debug.LogError(errmsg);
            // After logging, the task yields forever, so whatever steps this coroutine never sees
            // it finish.
            while(true)
                yield return null;
        }
        
        // The downloaded config is stored in NativeManager.configInfo and handed to
        // RemoteAssetSite in the same statement.
        RemoteAssetSite.ParseConfigInfo(NativeManager.configInfo = req.asset);      
    }

    static Req_Json request_config(string url)
    {
        var ast = new Req_Json(){
            url = url, method = HttpMethod.Get
        };

        // When a storage service exists, the request is attached to it under a file name derived
        // from the URL; otherwise the request carries no storage.
        if((ast.storage = RemoteAssetSite.GetStorage()) != null){
            ast.storage.SetName(RemoteAssetSite.UriToFileName(ast.url));
        }   
        ast = AssetDB.loader.Load(ast, true);
        return ast;
    }
}

internal class AppAot_LoadVersion : AppAotTask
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

        // On failure remoteVer and remoteHigh are left untouched.
        if(loader.error){
            error = true;
            errmsg = loader.errmsg;
            yield break;
        }

        var localVer = entity.localVer;
        var version = loader.version;
        entity.remoteVer = version;
        // remoteHigh is true only when the remote number is strictly greater: local 5 and remote 7
        // give true, while equal versions give false.
        entity.remoteHigh = version.version > localVer.version;
    }
}

internal class AppAot_Sdk : AppAotTask
{
    internal override IEnumerator Start()
    {
        var form = new NativeForm_Prelogin();
        NativeManager.Send(form);
        while(!form.isDone)
            yield return null;
        
        var response = form.response;
        // A null response is fatal without setting error; the coroutine just never ends.
        if(response == null){
            UnityEngine.Debug.LogError("get sdk info fail");
            while(true)
                yield return null;
        }
        entity.sdkInfo = response;

    }
}

internal class AppAot_LoadHotfix : AppAotTask
{
    internal override IEnumerator Start()
    { 
        var e = load_assembly();
        while(e.MoveNext())
            yield return null;
    }

    IEnumerator load_assembly()
    {
        // Assemblies are read and loaded one by one in entity.assemblies order and appended to
        // HotfixDll.hotAssemblies in that order.
        foreach(var asm in entity.assemblies)
        {   
            var e = BreakStep.Pause("load_assembly " + asm);
            while (e.MoveNext()) {
                yield return null;
            }
            var asset_id = "asm/hotfix/" + asm + ".bytes";
            byte[] buf;
            AssemblyCache cache;
            // A record in asmRecord redirects the read to the persistent cache as
            // <cacheRoot>/<asset id>.<hash>; for example, asm/hotfix/Game.bytes with hash abc is
            // read from cacheRoot/asm/hotfix/Game.bytes.abc. Without a record, the copy in
            // streaming assets is used.
            if(entity.asmRecord.assemblies.TryGetValue(asset_id, out cache)){
                // A read failure throws instead of stalling, ending this coroutine with an
                // exception.
                if(!FileTools.ReadFile($"{HotfixDll.cacheRoot}/{asset_id}.{cache.hash}", out buf)){
                    throw new System.Exception($"read persit {asset_id}.{cache.hash} fail");
                }
            }
            else if(!CppFileTools.ReadAsset(FileTools.streamAssetAssetsPath, asset_id, out buf)){
                throw new System.Exception($"read stream {asset_id} fail");
            }

            var assembly = System.Reflection.Assembly.Load(buf);
            if(assembly == null){
                throw new System.Exception($"Assembly [{asm}] from buffer fail");
            }
            HotfixDll.hotAssemblies.Add(assembly);
        } 
    }
}

internal class AppAot_LoadHotMeta : AppAotTask
{
    internal override IEnumerator Start()
    {
        var map = entity.asmRecord.assemblies;

        // Metadata uses the same cache-or-stream lookup as hotfix assemblies, but under the
        // asm/metadata/ id produced by get_meta_name.
        foreach(var asm in entity.metadatas)
        {   
            var name = get_meta_name(asm);
            var e = BreakStep.Pause("load meta:" + asm);
            while (e.MoveNext()) {
                yield return null;
            }
            byte[] buf;
            AssemblyCache cache;
            if(map.TryGetValue(name, out cache)){
                if(!FileTools.ReadFile($"{HotfixDll.cacheRoot}/{name}.{cache.hash}", out buf)){
                    throw new System.Exception($"read persit {name}.{cache.hash} fail");
                }
            }
            else if(!CppFileTools.ReadAsset(FileTools.streamAssetAssetsPath, name, out buf)){
                throw new System.Exception($"read stream {name} fail");
            }

            var cb = entity.metaUploader;
            var ret = cb(buf, name);
            // Only a zero return from the uploader counts as success; a nonzero result is neither
            // recorded nor reported, and the loop continues.
            if(ret == 0){
                HotfixDll.hotMetaUploaded.Add(name);
            }
        } 
    }

    static string get_meta_name(string n)
    {
        // A trailing .dll is dropped before the prefix and .bytes suffix are added, so Foo.dll and
        // Foo both become asm/metadata/Foo.bytes.
        if (n.EndsWith(".dll")) {
            n = n.Substring(0, n.Length - 4);
        }
        return "asm/metadata/" + n + ".bytes";  
    }
}
}
