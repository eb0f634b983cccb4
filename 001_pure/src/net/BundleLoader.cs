/*
 * Loads one asset bundle for a Req_AssetBundle and reports the result through the request's
 * OnComplete or OnError. Start makes up to three attempts. Each attempt first downloads the file,
 * when hot loading is on and the asset is marked Remote, and then opens it from disk. The steps
 * share the _err field. When a local file is corrupted, force_remote deletes the cached copy and
 * marks the asset Remote, so the next attempt downloads it again.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using pure.assetdb;
using pure.database;
using pure.utils.debug;
using pure.utils.fileTools;
using pure.utils.json;
using pure.utils.mathTools;
using pure.utils.task;
using AssetBundle = UnityEngine.AssetBundle;

namespace pure.net
{
    internal class BundleLoader : ILoadRunner, System.IDisposable
    {
        public bool error { get; private set; }
        public bool fatal { get { return true; } }
        public long byteLoaded
        {
            get; private set;
        }

        public long byteTotal {get;}
        private Req_AssetBundle _req;
        private Asset_Bundle _asset;
        private AssetBundle _bundle;

        internal BundleLoader(Req_AssetBundle req)
        {
            _req = req;
            _asset = req.source;
            byteTotal = _req.fileSize;
        }

        IEnumerator ILoadRunner.Start()
        {
            // A native bundle that is already attached is handed over at once, with no loading.
            if (_asset.nativeBundle)
            {
                _req.OnComplete(_asset.nativeBundle);
                yield break;
            }

            // Makes three attempts at most and stops at the first one that yields a bundle;
            // between failures, force_remote may switch the asset back to a fresh download.
            for (int i = 0; i < 3; i++)
            {
                IEnumerator ene = try_load();
                while (ene.MoveNext())
                {
                    yield return null;
                }

                if (_bundle)
                {
                    break;
                }

                force_remote();
            }

            // The null check and Unity's bool conversion together reject both a missing bundle and
            // a destroyed one; the last _err value names the failure in the log.
            if (_bundle != null && _bundle)
            {
                _req.OnComplete(_bundle);
            }
            else
            {
                error = true;
                _req.OnError();
                UnityEngine.Debug.LogError(
                    string.Format("load {0} fail, err: {1}", _asset.file, _err));
            }
        }

        enum load_error
        {
            OK,
            kRemoteFail,
            kFileCorrupted,
        }
        /// <summary>
        /// Written by load_remote and load_local, and read by try_load and force_remote; a step
        /// that returns early leaves it unchanged, so it can still hold the value from an earlier
        /// attempt.
        /// </summary>
        private load_error _err;
        /// <summary>
        /// Skips the disk load when the remote step ended with an error, so a failed download never
        /// leads to opening the file.
        /// </summary>
        IEnumerator try_load()
        {
            {
                IEnumerator ene = load_remote();
                while (ene.MoveNext())
                {
                    yield return null;
                }
                
                if (_err != load_error.OK)
                {
                    yield break;
                }
            }

            {
                IEnumerator ene = load_local();
                while (ene.MoveNext())
                {
                    yield return null;
                }
            }

        }

        void force_remote()
        {
            // Acts only when hot loading is on and the last attempt found a corrupted file; a
            // remote failure is retried without deleting anything.
            if ( false == AssetUtils.isHotloadSupported )
                return;

            if ( _err != load_error.kFileCorrupted )
            {
                return;
            }

            // 下载解压失败，强制重新下载AssetBundle试试，但下载的文件会校验
            string filePath = string.Format("{0}/{1}.{2}", FileTools.persistentCachePath, _asset.file, _asset.hashCode);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            // Marking the asset Remote makes load_remote download the file again on the next
            // attempt.
            _asset.storge = AssetStorge.Remote;
        }

        private static AssetBundle find_loaded(string name)
        {
            var bundles = AssetBundle.GetAllLoadedAssetBundles();
            foreach (var item in bundles)
            {
                if (item.name == name)
                {
                    return item;
                }
            }

            return null;
        }

        IEnumerator load_remote()
        {
            if ( false == AssetUtils.isHotloadSupported )
                yield break;

            if (_asset.storge != AssetStorge.Remote)
            {
                yield break;
            }

            // Up to three download tries run inside each outer attempt, so a failing network can
            // cost nine downloads before Start gives up.
            int retry = 3;
            for (int i = 0; i < retry; i++)
            {
                Req_AssetFile req = new Req_AssetFile(_asset, _asset.db);
                // Uses the request's storage service when it has one, and a plain HTTP download
                // otherwise.
                IRemoteFile loader = req.storage != null
                    ? req.storage.GetAsset(req)
                    : new HttpAsset(req).AppendVesion();

                IEnumerator e = loader.Start();
                while (e.MoveNext())
                {
                    yield return null;
                }

                // Only the result of the last try stays in _err; a success returns at once with
                // OK.
                if (loader.error)
                {
                    _err = load_error.kRemoteFail;
                }
                else
                {
                    _err = load_error.OK;
                    yield break;
                }
            }
        }

        IEnumerator load_local()
        {
            // Reaching this point while still Remote means the download did not change the
            // storage; the step logs and returns without touching _bundle or _err.
            if (_asset.storge == AssetStorge.Remote)
            {
                GlobalLogger.Error("should not happend : " + _asset.file + " still remote?");
                yield break;
            }

            // Persisted files carry the hash as a suffix, so for hash h the path is fileURL plus
            // .h; other storage uses fileURL as it is.
            var url = _asset.storge == AssetStorge.Persist ? _asset.fileURL + "." + _asset.hashCode : _asset.fileURL;
            AssetBundleCreateRequest req = AssetBundle.LoadFromFileAsync(url);
            while (!req.isDone)
            {
                // Progress is the request's 0 to 1 fraction scaled by the request's fileSize.
                byteLoaded = (long)(req.progress * byteTotal);
                yield return null;
            }

            _bundle = req.assetBundle;
            if (_bundle)
            {
                _err = load_error.OK;
                yield break;
            }

            // A load can fail because a bundle with the same name is already loaded; that bundle
            // is reused, and the file is marked corrupted only when none is found.
            var bundle = find_loaded(_asset.filePath);
            if (bundle)
            {
                _bundle = bundle;
                yield break;
            }

            _err = load_error.kFileCorrupted;
        }

        void System.IDisposable.Dispose()
        {
        }
    }
}
