/*
 * Holds one AssetSheet for each asset type registered in AssetFactory and forwards adds and
 * lookups to the sheet for a given type. A static current instance is swapped through SetInstance,
 * which clears loading state and the address book and then raises onAssetManagerUpdate. Static
 * helpers act only on that current instance: they release or unload the releasable types, and they
 * write the database when streamLoaded is non-zero. Version and storage are attached through
 * fluent setters that return the same instance, so they can be chained before MakeCurrent.
 */
using System.Collections;
using System.Collections.Generic;
using pure.utils;
using pure.utils.events;
using JetBrains.Annotations;
using pure.lua;
using pure.net;
using pure.utils.fileTools;
using pure.utils.task;
using pure.utils.mathTools;

namespace pure.assetdb
{
    public class AssetDB : IEnumerable<AssetSheet>
    {
        public const int LOAD_QUAUD_COUNT = 20;

        public struct BufferSize
        {
            public int strings;
            public int datas;
            public int total;
        }

        public const string MAGIC_HEAD = "ver";
        public const uint MAGIC_CODE = 2874143930u;
        public const int ENCODE_VERSION = 3;
        public bool partRead;
        public static AssetReadMode readMode = AssetReadMode.AssetDataBase;
        /// <summary>
        /// The shared loader queue is built with LOAD_QUAUD_COUNT (20) as its argument, and the
        /// background queue is built with 1.
        /// </summary>
        public static readonly LoadQueue loader = new LoadQueue(LOAD_QUAUD_COUNT);
        public static readonly LoadQueue background = new LoadQueue(1);

        public BufferSize bufferSize;

        /// <summary>
        /// Acts as a dirty counter. SaveIfDirty writes the database only when this value is
        /// non-zero.
        /// </summary>
        public int streamLoaded;

        public long versionCode;

        /// <summary>
        /// Keyed through AssetTypeComparer, which compares AssetType values and hashes them by
        /// their integer value.
        /// </summary>
        private readonly Dictionary<AssetType, AssetSheet> _sheets = new Dictionary<AssetType, AssetSheet>(new AssetTypeComparer());

        public AssetDB()
        {
            // A sheet is created up front for each registered type, so Sheet returns null only for
            // a type the factory never registered. Add and SelectOne use the result of Sheet
            // directly, so they need a registered type.
            foreach (var type in AssetFactory.GetTypes())
            {
                _sheets.Add(type, new AssetSheet(type, this));
            }
        }

        public AssetSheet Sheet(AssetType type) { return _sheets.TryGetValue(type, out var sheet) ? sheet : null; }

        public void Add(AssetType type, Asset asset) { Sheet(type).Add(asset); }

        public Asset SelectOne(AssetType type, string id) { return Sheet(type).SelectOne(id); }

        public T SelectOne<T>(AssetType type, string id) where T : class { return Sheet(type).SelectOne<T>(id); }

        public IEnumerator<AssetSheet> GetEnumerator() { return _sheets.Values.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public static AssetDB instance { get; private set; }

        public static void SetInstance(AssetDB value)
        {
            // Passing the instance that is already current does nothing, so loading state is kept
            // and listeners are not raised.
            if (ReferenceEquals(instance, value))
            {
                return;
            }

            Asset.ClearLoading();
            AssetUtils.ResetAddressBook();
            instance = value;
            onAssetManagerUpdate?.Invoke();
        }

        public static void FreeMemory(AssetLife life)
        {
            if (instance != null)
            {
                // Only sheets whose type is in releasable_types are visited. Within each sheet,
                // only assets implementing IReleasableAsset receive the life bound.
                foreach (var type in AssetFactory.releasable_types)
                {
                    var sheet = instance.Sheet(type);
                    sheet.ReleaseAsset(life);
                }
            }
        }

        public static void UnloadUnusedAssets()
        {
            if (instance != null)
            {
                foreach (var type in AssetFactory.releasable_types)
                {
                    var sheet = instance.Sheet(type);
                    sheet.UnloadUnusedAssets();
                }
            }
        }

        public static void SaveIfDirty()
        {
            if (instance == null)
            {
                return;
            }

            if (instance.streamLoaded == 0)
            {
                return;
            }

            // The counter is cleared before the write, so a second SaveIfDirty call with no new
            // stream loads does nothing.
            instance.streamLoaded = 0;
            instance.Write();
        }

        public void DestoryAssets()
        {
            // Every sheet except Bundle is destroyed inside the loop, and the Bundle sheet is
            // destroyed separately after the loop finishes.
            foreach (var pair in _sheets)
            {
                if (pair.Key != AssetType.Bundle)
                {
                    pair.Value.DestoryAssets();
                }
            }

            _sheets[AssetType.Bundle].DestoryAssets();
        }

        public StoragePath storage { get; private set; }

        public VersionData version { get; private set; }

        public AssetDB SetVersion(VersionData value)
        {
            version = value;
            return this;
        }

        public AssetDB SetStorage(StoragePath value)
        {
            storage = value;
            return this;
        }

        public AssetDB MakeCurrent()
        {
            SetInstance(this);
            return this;
        }

        [PublicAPI]
        public AssetDB Write(string file)
        {
            new AssetDBWriter(file, this).Write();
            return this;
        }

        public static SimpleEvent onAssetManagerUpdate { get; } = new SimpleEvent();

        /// <summary>
        /// Writes to the path held in HotfixDll.currentBundleFile.
        /// </summary>
        public AssetDB Write() { return Write(HotfixDll.currentBundleFile); }
    }
}
