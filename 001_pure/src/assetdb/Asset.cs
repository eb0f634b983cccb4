/*
 * Root of the asset hierarchy. It declares the serialization, availability and teardown members
 * each asset kind fills in. It also keeps a static set of assets currently loading, which
 * diagnostics read through loadingCount and GetLoadingObject. Subclasses add to that set through
 * loading_lock, which removes its entry on dispose, or through AddLoading and RemoveLoading
 * directly. It also maps a storage kind to its root directory and derives a display name from
 * file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using pure.cpp;
using pure.database;
using pure.net;
using pure.utils.fileTools;
using pure.utils.mathTools;
using pure.utils.task;

namespace pure.assetdb
{
    [Serializable]
    public abstract class Asset
    {
        /// <summary>
        /// Static and shared by every asset. Being a HashSet, an asset counts once however many
        /// times it is added, and one Remove clears it even if two locks added it.
        /// </summary>
        private static readonly HashSet<Asset> loadings = new HashSet<Asset>();

        /// <summary>
        /// Disposing twice is harmless because the first Dispose nulls the stored asset. A
        /// default-constructed value holds null and removes nothing.
        /// </summary>
        protected struct loading_lock : IDisposable
        {
            private Asset _asset;

            internal loading_lock(Asset asset)
            {
                _asset = asset;

                loadings.Add(_asset);
            }

            public void Dispose()
            {
                if (_asset != null)
                {
                    loadings.Remove(_asset);
                    _asset = null;
                }
            }
        }

        public abstract void Destory();

        public abstract AssetType type { get; }

        public abstract bool available { get; }

        public abstract void ReadBytes(AssetReadContext ctx);

        public abstract void WriteBytes(AssetWriteContext ctx);

        protected static void AddLoading(Asset asset)
        {
            loadings.Add(asset);
        }

        protected static void RemoveLoading(Asset asset)
        {
            loadings.Remove(asset);
        }

        internal static void ClearLoading()
        {
            loadings.Clear();
        }

        public static int loadingCount => loadings.Count;

        public static string GetLoadingObject()
        {
            var sb = new StringBuilder();
            foreach (Asset asset in loadings)
            {
                sb.AppendFormat("loading: {0}\r\n", asset);
            }

            return sb.ToString();
        }

        private string _name;

        public virtual string id => file;

        public string GetRootDirectory(AssetStorge storage)
        {
            switch (storage)
            {
                case AssetStorge.Stream:

                    return FileTools.streamAssetAssetsPath;

                // Remote and Persist both resolve to the persistent cache root. Only Stream uses
                // the streaming assets root.
                case AssetStorge.Remote:
                case AssetStorge.Persist:

                    return FileTools.persistentCachePath;

                default:

                    throw new ArgumentOutOfRangeException(nameof(storage), storage, null);
            }
        }

        public string name
        {
            get
            {
                // Cached after the first non-empty result, so changing file later does not refresh
                // the name.
                if (string.IsNullOrEmpty(_name))
                {
                    _name = FileTools.GetFileName(file);
                }

                return _name;
            }
        }

        public string file;

        public AssetDB db;

        /// <summary>
        /// By default no guid is reported. AddressAsset overrides this to return its stored guid
        /// and true.
        /// </summary>
        internal virtual bool GetGuid(out HashCode c)
        {
            c = default;
            return false;
        }
    }
}
