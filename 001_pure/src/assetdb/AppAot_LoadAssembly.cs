/*
 * Downloads every hotfix assembly in the remote database whose id is missing from the assembly
 * record or whose recorded version is lower. The record entry is replaced before its download
 * starts. All downloads are started together, and each loader's completion callback raises shared
 * counters with Interlocked. Start polls those counters every frame to report progress, and
 * finishes once every download has reported done.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using pure.net;
using pure.utils.debug;

namespace pure.assetdb
{
    internal class AppAot_LoadAssembly : AppAotTask
    {
        /// <summary>
        /// _total is set once before the downloads start. _done and _cnt_err are raised only inside
        /// the loader callback.
        /// </summary>
        private int _total;
        private int _done;
        private int _cnt_err;

        internal override IEnumerator Start()
        {
            AssetSheet sheet = entity.remoteDB.Sheet(AssetType.Hotfix);
            Dictionary<string, AssemblyCache> caches = entity.asmRecord.assemblies;
            List<Asset_Hotfix> pending = new List<Asset_Hotfix>();

            foreach (Asset_Hotfix hotfix in sheet.ToArray<Asset_Hotfix>())
            {
                AssemblyCache cache;
                // For example, if the record has version 2 for an id and the remote has 3, the
                // hotfix is queued and the record entry becomes version 3. Equal versions are
                // skipped.
                if (!caches.TryGetValue(hotfix.id, out cache) || cache.version < hotfix.version)
                {
                    pending.Add(hotfix);
                    cache = new AssemblyCache
                    {
                        id       = hotfix.id,
                        hash     = hotfix.hashCode,
                        version  = hotfix.version,
                        fileSize = hotfix.fileSize,
                    };
                    if (!caches.ContainsKey(cache.id))
                    {
                        caches.Add(cache.id, cache);
                    }
                    else
                    {
                        caches[cache.id] = cache;
                    }
                }
            }

            // When nothing is pending, the task ends at once and leaves isDone and progress
            // unchanged.
            if (pending.Count > 0)
            {
                _total = pending.Count;
                foreach (Asset_Hotfix hotfix in pending)
                {
                    hotfix.storge = AssetStorge.Persist;
                    load_asset(hotfix);
                }

                // Waits until every started download has reported done, failed ones included. For
                // example, 3 pending with 1 done gives a progress of 0.333.
                while (_done < _total)
                {
                    progress = (float) _done / _total;
                    yield return null;
                }

                isDone = true;
                // A failed callback has set error. errmsg then gives the counts, and AppAotLoader
                // stops the sequence on it.
                if (error)
                {
                    errmsg = string.Format("load status , done {0}, error:{1}, total:{2}", _done, _cnt_err, _total);
                }
            }
        }

        private void load_asset(IFileAsset asset)
        {
            Req_File req = new Req_File(asset);
            IRemoteFileLoader loader = req.DirectLoader();
            loader.SetThreadPolicy(LoadThreadPolicy.NonePooling);
            loader.RetryCount(3);
            // Intermediate reports are ignored. A download is counted only when done is true, and
            // a non-zero errno marks it as failed instead of persisted.
            loader.SetProgress((long current, bool done) =>
            {
                if (!done)
                {
                    return;
                }

                Interlocked.Increment(ref _done);
                if (loader.errno != 0)
                {
                    error = true;
                    Interlocked.Increment(ref _cnt_err);
                    GlobalLogger.Error(asset.filePath + " load fail, " + loader.errmsg);
                    return;
                }

                asset.storge = AssetStorge.Persist;
            });
            loader.Load();
        }
    }
}
