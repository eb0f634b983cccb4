/*
 * Ensures the new version's bundle.ver exists under HotfixDll.cacheRoot. If the file is already on
 * disk, the step ends at once. Otherwise it downloads the file from RemoteAssetSite.ResourceRoot
 * with progress and writes the bytes to the path CheckAsset reads next.
 */
using pure.assetdb;
using pure.net;
using pure.utils.fileTools;
using System.Collections;
using System.IO;

namespace game.entry
{
    // 下载新的 bundle.ver
    class AppRotate_LoadDB : AppRotateTask
    {
        protected override IEnumerator Run()
        {
            string ver_relate = ctx.to.directory + "/bundle.ver";
            string path_full = HotfixDll.cacheRoot + "/" + ver_relate;
            if (File.Exists(path_full))
            {
                yield break;
            }

            var req = new Req_Bytes
            {
                url = RemoteAssetSite.ResourceRoot + "/" + ver_relate,
                fileSize = 1000,
                mode = LoadMode.Load
            };
            req.storage = RemoteAssetSite.GetStorage();
            // A storage object is optional; when present it is tagged with the version and the
            // remote object name.
            if (req.storage != null)
            {
                req.storage.SetVersion(ctx.to.version).SetName(RemoteAssetSite.ObjectName(ver_relate));
            }

            req = AssetDB.loader.Load(req, true);
            while (!req.isDone)
            {
                float total = req.totalValue;
                // An unknown or zero total falls back to 100, so the ratio stays finite.
                if (total <= 0)
                {
                    total = 100;
                }
                this.progress = req.currentValue / total;
                yield return null;
            }
            // A failed download fails the step, and nothing is written.
            if (req.error)
            {
                this.error = true;
                this.errmsg = string.Format("load bundle {0} fail", ctx.to);
                yield break;
            }

            FileTools.WriteFile(path_full, req.asset);
        }
    }
}
