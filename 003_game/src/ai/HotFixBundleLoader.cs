/*
 * Loads an asset bundle with retries; Replace registers a factory so Req_AssetBundle creates this
 * loader as its runner. Start reuses a native bundle that is already attached; otherwise it makes
 * up to three attempts, each downloading the file when the asset is marked Remote and then loading
 * it from disk. A disk load that fails, with no loaded bundle of the same name, writes a report
 * and marks the file corrupted. force_remote then deletes the cached copy and switches storage to
 * Remote, so the next attempt downloads it again. The result reaches the request through
 * OnComplete or OnError.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using pure.assetdb;
using pure.net;
using pure.utils.debug;
using pure.utils.fileTools;
using UnityEngine;
using XLua;
namespace game.ai
{
    internal class HotFixBundleLoader : ILoadRunner, IDisposable
    {
        /// <summary>
        /// Outcome of the latest remote or local step; try_load reads it to decide whether to
        /// continue, and force_remote acts only on kFileCorrupted.
        /// </summary>
        enum load_error
        {
            OK,
            kRemoteFail,
            kFileCorrupted,
            kUnknown
        }
        
        private readonly Req_AssetBundle _req;
        private readonly Asset_Bundle _asset;
        private AssetBundle _bundle;
        private load_error _err;

        private static ILoadRunner internal_replace_callback(Req_AssetBundle req)
        {
            return new HotFixBundleLoader(req);
        }

        internal static void Replace()
        {
            Req_AssetBundle.runnerFactory = internal_replace_callback;
        }

        public bool error { get; private set; }

        public bool fatal => true;

        public long byteLoaded { get; private set; }

        public long byteTotal { get; }

        internal HotFixBundleLoader(Req_AssetBundle req)
        {
            _req = req;
            _asset = req.source;
            // Total size used to scale the async load's 0..1 progress into byteLoaded.
            byteTotal = _req.fileSize;
        }

        private static AssetBundle find_loaded(string name)
        {
            var loaded = AssetBundle.GetAllLoadedAssetBundles();
            foreach (var assetBundle in loaded)
            {
                if (assetBundle.name == name)
                {
                    return assetBundle;
                }
            }

            return null;
        }

        IEnumerator ILoadRunner.Start()
        {
            if (_asset.nativeBundle)
            {
                _req.OnComplete(_asset.nativeBundle);
                yield break;
            }
            // Up to three attempts; a corrupted disk file is deleted between attempts so the next
            // one downloads it afresh.
            for (var i = 0; i < 3; i++)
            {
                var enumerator = try_load();
                while (enumerator.MoveNext())
                {
                    yield return null;
                }
                
                if (_bundle)
                {
                    break;
                }
                
                // Has effect only when the failure was a corrupted file and hot loading is
                // supported; a remote failure leaves storage as it is, so the next attempt repeats
                // the download.
                force_remote();
            }
            if (_bundle != null && _bundle)
            {
                _req.OnComplete(_bundle);
            }
            else
            {
                error = true;
                _req.OnError();
                Debug.LogError($"hotfix load {_asset.file} fail, err: {_err}");
            }
        }

        private IEnumerator try_load()
        {
            var e = load_remote();
            while (e.MoveNext())
            {
                yield return null;
            }

            // A failed download ends this attempt before any disk load; when load_remote skipped
            // the download, _err keeps its earlier value.
            if (_err != 0)
            {
                yield break;
            }
            
            e = load_local();
            while (e.MoveNext())
            {
                yield return null;
            }
        }
        
        private void force_remote()
        {
            if (!AssetUtils.isHotloadSupported)
            {
                return;
            }
            if (_err != load_error.kFileCorrupted)
            {
                return;
            }

            // Path of the cached download: the file name plus its hash code, under the persistent
            // cache folder.
            var file = $"{FileTools.persistentCachePath}/{_asset.file}.{_asset.hashCode}";
            if (File.Exists(file))
            {
                File.Delete(file);
            }

            _asset.storge = AssetStorge.Remote;
        }
        
        private IEnumerator load_remote()
        {
            if (!AssetUtils.isHotloadSupported)
            {
                yield break;
            }
            if (_asset.storge != AssetStorge.Remote)
            {
                yield break;
            }

            // Each download is tried up to three times; together with the outer loop, a bundle can
            // be requested up to nine times.
            for (int i = 0; i < 3; i++)
            {
                var req = new Req_AssetFile(_asset, _asset.db);
                var loader = (req.storage == null) ? new HttpAsset(req).AppendVesion() : req.storage.GetAsset(req);
                var enumerator = loader.Start();
                while (enumerator.MoveNext())
                {
                    yield return null;
                }

                if (loader.error)
                {
                    _err = load_error.kRemoteFail;
                    continue;
                }

                _err = load_error.OK;
                yield break;
            }
        }

        private IEnumerator load_local()
        {
            if (_asset.storge == AssetStorge.Remote)
            {
                GlobalLogger.Error("should not happend : " + _asset.file + " still remote?");
                yield break;
            }

            // Persisted files carry the hash code as a suffix; other storages load fileURL
            // directly.
            var file = (_asset.storge == AssetStorge.Persist)
                ? $"{_asset.fileURL}.{_asset.hashCode}"
                : _asset.fileURL;
            var req = AssetBundle.LoadFromFileAsync(file);
            while (!req.isDone)
            {
                // Example: progress 0.5 with byteTotal 2000 gives byteLoaded 1000.
                byteLoaded = (long)(req.progress * byteTotal);
                yield return null;
            }

            _bundle = req.assetBundle;
            if (_bundle)
            {
                _err = load_error.OK;
                yield break;
            }

            // A null result can mean the same bundle is already loaded under this path; that
            // bundle is reused instead of treating the file as bad.
            var alreadyLoaded = find_loaded(_asset.filePath);
            if (alreadyLoaded)
            {
                _bundle = alreadyLoaded;
                yield break;
            }
            
            var report = new StringBuilder();
            if (((AssetBundle)null))
            {
                report.AppendLine($"fuck, somehow {file} already loaded, {_asset.nativeBundle}");
            }
            else
            {
                report.AppendLine($"fuck , {file} load fail because of nothing, {_asset.nativeBundle}");
            }

            // Leaves a report under the hotfix cache root; kFileCorrupted then makes Start delete
            // the file and download it again.
            File.WriteAllText($"{HotfixDll.cacheRoot}/{_asset.filePath}_bad.report", report.ToString());
            _err = load_error.kFileCorrupted;
        }

        void IDisposable.Dispose()
        {
            
        }
    }
}
