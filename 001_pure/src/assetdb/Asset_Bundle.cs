/*
 * Record for one Unity asset bundle: its storage kind, size, hash and dependency names, plus the
 * runtime state of the loaded bundle. Load queues an async request on the shared loader and
 * reports through listeners. Read opens local files synchronously and falls back to Load for
 * remote storage. A reference count kept by Use and Release, together with keepForever, decides
 * when unload_asset really unloads. Dependency names are resolved lazily against the database's
 * bundle sheet for FindRelatedBundleData.
 */
using System;
using pure.cpp;
using pure.database;
using pure.net;
using pure.refactor.serialize;
using pure.utils.debug;
using pure.utils.events;
using pure.utils.fileTools;
using pure.utils.mathTools;
using UnityEngine;

namespace pure.assetdb
{
    public sealed class Asset_Bundle : Asset, IFileAsset
    {
        /// <summary>
        /// Load moves Nothing to Loading, then to Loaded or Error; Read jumps straight to Loaded.
        /// unload_asset returns Loaded to Nothing but leaves Error in place, so a failed bundle
        /// keeps reporting Error to later Load calls.
        /// </summary>
        private enum Status
        {
            Nothing,
            Loading,
            Error,
            Loaded
        }

        private class LoadEvent : SimpleEvent<Asset_Bundle, LoadResult>
        {
            // nothing
        }

        private readonly LoadEvent _events = new LoadEvent();
        private Status _status;
        private Asset_Bundle[] _depends;

        #region const values

        public AssetStorge storge { get; set; } = AssetStorge.Remote;

        public string filePath => file;

        public string[] dependencies = new string[0];

        public override AssetType type => AssetType.Bundle;
        /// <summary>
        /// Uses Unity's object truthiness, so a bundle that was unloaded or destroyed natively
        /// counts as unavailable.
        /// </summary>
        public override bool available => nativeBundle;

        #endregion

        // dynamic
        public bool keepForever { get; set; }

        public AssetBundle nativeBundle { get; private set; }

        /// <summary>
        /// Example: Stream storage with file "ui/main" gives streamAssetAssetsPath + "/ui/main".
        /// Read appends "." and the hash to this path for Persist storage.
        /// </summary>
        public string fileURL => GetRootDirectory(storge) + "/" + file;

        #region private

        private int _refcount;

        #endregion private

        #region interface

        public void Use()
        {
            ++_refcount;
        }

        /// <summary>
        /// Underflow is logged and clamped to zero rather than thrown. An unload is then attempted,
        /// which only goes ahead when the count is zero and keepForever is off.
        /// </summary>
        public void Release()
        {
            --_refcount;
            if (_refcount < 0)
            {
                GlobalLogger.Error($"{filePath} ref count is negtive {_refcount}");
                _refcount = 0;
            }

            unload_asset();
        }

        /// <summary>
        /// Forces an unload by zeroing the count and clearing keepForever, whatever Use calls are
        /// outstanding.
        /// </summary>
        public override void Destory()
        {
            _refcount = 0;
            keepForever = false;
            unload_asset();
        }

        #endregion

        private void unload_asset()
        {
            if (_refcount != 0) return;
            if (keepForever) return;

            // Unload(true) also destroys objects already loaded from the bundle, so assets taken
            // from it become invalid.
            if (nativeBundle)
            {
                nativeBundle.Unload(true);
            }
            nativeBundle = null;

            // Releasing while Loading only logs and leaves the status at Loading. The pending
            // callback will still set Loaded and store the new bundle.
            switch (_status)
            {
                case Status.Loading:

                    GlobalLogger.Error("release unloading bundle:" + name);

                    break;

                case Status.Loaded:

                    _status = Status.Nothing;

                    break;

                default: throw new ArgumentOutOfRangeException();

                case Status.Nothing:
                case Status.Error:

                    break;
            }
        }

        #region Dependency

        /// <summary>
        /// Runs once. The resolved array, even when empty, is cached in _depends and is not rebuilt
        /// if dependencies changes later.
        /// </summary>
        private void ensure_depends()
        {
            if (_depends != null) return;

            if (dependencies.Length == 0)
            {
                _depends = ZeroBuffer<Asset_Bundle>.Buffer;

                return;
            }

            // Missing and self-referencing names are logged and skipped, so the array is
            // compacted. Example: three names where the second is missing leave resolvedCount at 2
            // and a trimmed two-element array.
            var resolved = new Asset_Bundle[dependencies.Length];
            var sheet = db.Sheet(AssetType.Bundle);
            var resolvedCount = 0;
            for (int i = 0; i < resolved.Length; i++)
            {
                var implicitBundle = sheet.SelectOne<Asset_Bundle>(dependencies[i]);
                if (implicitBundle == null)
                {
                    GlobalLogger.Error($"AssetBundle {dependencies[i]} not packin");
                }
                else if (implicitBundle == this)
                {
                    GlobalLogger.Error($"AssetBundle {dependencies[i]} using self");
                }
                else
                {
                    resolved[resolvedCount++] = implicitBundle;
                }
            }

            if (resolvedCount == 0)
            {
                resolved = ZeroBuffer<Asset_Bundle>.Buffer;
            }
            else if (resolved.Length != resolvedCount)
            {
                var trim = new Asset_Bundle[resolvedCount];
                System.Array.Copy(resolved, trim, resolvedCount);
                resolved = trim;
            }

            _depends = resolved;
        }

        /// <summary>
        /// Adds only the direct dependencies, not their own dependencies, then the bundle itself. A
        /// set such as BundleCollection drops duplicates.
        /// </summary>
        public void FindRelatedBundleData(System.Collections.Generic.ICollection<Asset_Bundle> to)
        {
            ensure_depends();

            for (var i = 0; i < _depends.Length; i++)
            {
                to.Add(_depends[i]);
            }

            to.Add(this);
        }

        #endregion

        #region Events

        public void AddListener(Action<Asset_Bundle, LoadResult> loadedAction)
        {
            _events.AddListener(loadedAction);
        }

        public void RemoveListener(Action<Asset_Bundle, LoadResult> loadedAction)
        {
            _events.RemoveListener(loadedAction);
        }

        #endregion

        public void Load()
        {
            Load(false);
        }

        public bool loading => _status == Status.Loading;

        /// <summary>
        /// Only the Nothing state starts a request. Loaded and Error replay the stored result to
        /// current listeners at once. Loading does nothing, because the pending callback will
        /// notify them.
        /// </summary>
        public void Load(bool startImmediatorly)
        {
            switch (_status)
            {
                case Status.Nothing:

                    _status = Status.Loading;
                    AddLoading(this);

                    var req = new Req_AssetBundle()
                    {
                        url = fileURL,
                        source = this,
                        fileSize = fileSize
                    };

                    AssetDB.loader.Load<AssetBundle, Req_AssetBundle>(req, on_bundle_loaded, startImmediatorly);

                    break;

                case Status.Error:

                    _events.Invoke(this, LoadResult.Error);

                    break;

                case Status.Loaded:

                    _events.Invoke(this, LoadResult.OK);

                    break;

                default: throw new ArgumentOutOfRangeException();

                case Status.Loading:
                    break;
            }
        }

        /// <summary>
        /// Removes the loading entry added in Load before publishing. Any result other than OK or
        /// Error throws before listeners hear of it.
        /// </summary>
        private void on_bundle_loaded(Req_AssetBundle req)
        {
            RemoveLoading(this);

            switch (req.result)
            {
                case LoadResult.OK:
                    _status = Status.Loaded;
                    nativeBundle = req.asset;
                    break;

                case LoadResult.Error:
                    _status = Status.Error;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(req.result), req.result, null);
            }

            _events.Invoke(this, req.result);
        }

        /// <summary>
        /// Checks the persisted copy named file.hash under the persistent cache. A missing file, a
        /// wrong length or a different MD5 all count as corrupted. The size test runs first, so the
        /// hash is computed only for files whose size matches.
        /// </summary>
        public bool FileCorrupted()
        {
            var path = $"{FileTools.persistentCachePath}/{file}.{hashCode}";
            var info = new System.IO.FileInfo(path);
            if (!info.Exists)
            {
                return true;
            }

            if (info.Length != fileSize)
            {
                return true;
            }

            var m = new FileMD5(path);
            return m.CalcHash() != hashCode;
        }

        /// <summary>
        /// Synchronous path. Remote bundles are routed to the async Load, while local ones open
        /// with AssetBundle.LoadFromFile and report OK at once.
        /// </summary>
        public void Read()
        {
            if (_status == Status.Loading)
            {
                GlobalLogger.Warn($"try read loading ab {name}, status : {_status}");
                return;
            }

            if (storge == AssetStorge.Remote)
            {
                Load();
                return;
            }

            // A bundle that is already loaded is not reopened, and listeners are not invoked
            // again.
            if (!nativeBundle)
            {
                var path = fileURL;

                if (storge == AssetStorge.Persist)
                {
                    path = $"{path}.{hashCode}";
                }

                nativeBundle = AssetBundle.LoadFromFile(path);
                _status = Status.Loaded;

                _events.Invoke(this, LoadResult.OK);
            }
        }

        public long version { get; set; }

        public long fileSize { get; set; }

        public HashCode hashCode { get; set; }

        public long installVersion { get; private set; }

        /// <summary>
        /// The order must mirror WriteBytes after its leading type int. installVersion is set only
        /// here, capturing the version read from data.
        /// </summary>
        public override void ReadBytes(AssetReadContext ctx)
        {
            var sheet = ctx.ba;
            var strings = ctx.strings;

            version = sheet.ReadLong();
            installVersion = version;

            hashCode = ctx.ba.ReadHash();
            fileSize = sheet.ReadLong();
            storge = (AssetStorge)ctx.ba.ReadInt();
            file = ByteArrayTools.ReadString(sheet, strings);

            // Zero dependencies reuse a shared empty array instead of allocating a new one.
            var depn = sheet.ReadInt();
            if (depn == 0)
            {
                dependencies = ZeroBuffer<string>.Buffer;

                return;
            }

            dependencies = new string[depn];

            for (var i = 0; i < depn; ++i)
            {
                dependencies[i] = ByteArrayTools.ReadString(sheet, strings);
            }
        }

        public override void WriteBytes(AssetWriteContext ctx)
        {
            using (var sheet = new ByteWriter())
            {
                sheet.WriteInt((int)type);
                sheet.WriteLong(version);
                sheet.WriteHash(hashCode);
                sheet.WriteLong(fileSize);
                sheet.WriteInt((int)storge);
                ByteArrayTools.WriteString(sheet, file, ctx.stringPool);

                sheet.WriteInt(dependencies.Length);
                for (var i = 0; i < dependencies.Length; ++i)
                {
                    ByteArrayTools.WriteString(sheet, dependencies[i], ctx.stringPool);
                }

                ctx.sheet.WriteChild(sheet);
            }
        }
    }
}
