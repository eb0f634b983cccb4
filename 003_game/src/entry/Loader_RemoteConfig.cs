/*
 * Fetches the remote configuration JSON from the configURL in the SDK info, or reuses the copy
 * already held in NativeManager.configInfo. A successful fetch is stored there so later runs skip
 * the request.
 */
using UnityEngine;
using System.Collections;
using pure.net;
using pure.assetdb;
using pure.utils.json;

namespace game.entry {
    class Loader_RemoteConfig : GameTask {
        public JsonNode result { get;private set; }
        static Req_Json load_config(string url) {
            var req = new Req_Json {
                url = url,
                method = HttpMethod.Get
            };
            // When a storage is available, it is named after the URL.
            var store = req.storage = RemoteAssetSite.GetStorage();

            if (store != null)
                store.SetName(RemoteAssetSite.UriToFileName(req.url));
            req = AssetDB.loader.Load(req, immediate: true);
            return req;
        }
        protected override IEnumerator Run() {
            if (pure.native.NativeManager.configInfo != null) {
                result = pure.native.NativeManager.configInfo;
                isDone = true;
                yield break;
            }
            var baseUrl = (string)pure.native.NativeManager.sdkInfo["configURL"];
            var req = load_config(baseUrl);
            
            while (!req.isDone) {
                var total = req.totalValue;
                // An unknown total is treated as 100, so a current value of 40 shows as 0.4.
                if (total <= 0) total = 100;
                progress = req.currentValue / total;
                yield return null;
            }
            // isDone is set before the error check, so a failed fetch also ends the task, with
            // error set.
            isDone = true;
            if (req.error) {
                error = true;
                errmsg = "load config fail";
                yield break;
            }
            pure.native.NativeManager.configInfo = req.asset;
            result = req.asset;
            
        }
        
        
    }
}
