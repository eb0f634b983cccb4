/*
 * Downloads bundle.ver from the remote version's directory and decodes only its Hotfix sheet into
 * a new AssetDB. That database becomes entity.remoteDB, which AppAot_LoadAssembly reads next.
 */
using System.Collections;
using pure.net;

namespace pure.assetdb
{
    internal class AppAot_LoadAssetDB : AppAotTask
    {
        private AssetDB _remote;

        internal override IEnumerator Start()
        {
            string file = entity.remoteVer.directory + "/bundle.ver";
            Req_Bytes req = new Req_Bytes
            {
                url      = RemoteAssetSite.ResourceRoot + "/" + file,
                fileSize = 1000L,
                mode     = LoadMode.LoadCache,
            };
            // Storage is optional. When one exists, it is tagged with the remote version and the
            // file's object name.
            if ((req.storage = RemoteAssetSite.GetStorage()) != null)
            {
                req.storage.SetVersion(entity.remoteVer.version).SetName(RemoteAssetSite.ObjectName(file));
            }

            req = AssetDB.loader.Load<Req_Bytes>(req, true);
            while (!req.isDone)
            {
                float total = req.totalValue;
                // While the total size is still unknown, progress is measured against 100 to avoid
                // dividing by zero.
                if (total <= 0f)
                {
                    total = 100f;
                }

                progress = req.currentValue / total;
                yield return null;
            }

            isDone = true;
            // On failure, remoteDB is left unset and AppAotLoader stops before AppAot_LoadAssembly
            // uses it.
            if (req.error)
            {
                errmsg = "remote bundle.ver download error";
                error = true;
                yield break;
            }

            _remote = new AssetDB();
            AssetType[] sheets = { AssetType.Hotfix };
            // Passing only Hotfix makes the decoder mark this DB as partRead, so AssetDBWriter
            // refuses to save it.
            new AssetDBDecoder(_remote, sheets).Decode(req.asset);
            entity.remoteDB = _remote;
        }
    }
}
