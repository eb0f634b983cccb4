/*
 * Static entry points for finding and loading assets through the global AssetDB and one shared
 * AddressIndexer. Address calls go through the indexer, whose per-type caches fill on first use.
 * After AssetDB.instance changes, ResetAddressBook must be called before new names are seen. Path
 * and hash lookups go straight to the matching sheet. Read, Load and LoadAsset throw when the file
 * is missing or is not a UnityAsset of the requested type, and otherwise return that asset's own
 * task.
 */
using pure.database;
using pure.utils.debug;
using pure.utils.fileTools;
using pure.utils.mathTools;
using UnityEngine;

namespace pure.assetdb
{
    public static class AssetUtils
    {
        // 是否启用 asset热更新
        public static bool isHotloadSupported = true;

        public static bool systemReady;

        /* 是不是 pc 调试 */
        public static bool isPcDebuging;

        /// <summary>
        /// This always returns true.
        /// </summary>
        public static bool isGameMode
        {
            get
            {
                return true;
            }
        }

        public static bool isSceneDebuging;

        public static void ResetAddressBook()
        {
            s_address_book = new AddressIndexer();
        }

        /// <summary>
        /// The generic type chooses the sheet, so the same address can map to different files for
        /// different T.
        /// </summary>
        public static bool AddressToPath<T>(string address, out string path) where T : Object
        {
            AssetType type = AssetTypeUtils.GetType<T>();
            return s_address_book.Find(type, address, out path);
        }
        
        public static bool Contains<T>(string path) where T : Object
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            AssetType type = AssetTypeUtils.GetType<T>();
            return AssetDB.instance.SelectOne(type, path) != null;
        }

        /// <summary>
        /// An empty hash returns false without touching the DB.
        /// </summary>
        public static bool Contains<T>(HashCode hash) where T : Object
        {
            if (hash.Empty())
            {
                return false;
            }

            AssetType type = AssetTypeUtils.GetType<T>();
            return AssetDB.instance.Sheet(type).SelectOne(hash) != null;
        }

        public static string GUIDToPath<T>(HashCode hash) where T : Object
        {
            if (hash.Empty())
            {
                return string.Empty;
            }

            Asset a = AssetDB.instance.Sheet(AssetTypeUtils.GetType<T>()).SelectOne(hash);
            if (a == null)
            {
                return string.Empty;
            }

            return a.file;
        }

        /// <summary>
        /// Resolves the address for T, then looks the resulting path up in the Prefab sheet and
        /// returns that asset's guid. Each failed step returns HashCode.Zero.
        /// </summary>
        public static HashCode AddressToGUID<T>(string addr) where T : Object
        {
            if (string.IsNullOrEmpty(addr))
            {
                return HashCode.Zero;
            }

            AssetType type = AssetTypeUtils.GetType<T>();
            if (!s_address_book.Find(type, addr, out var path))
            {
                return HashCode.Zero;
            }
            
            Asset_Prefab ap = AssetDB.instance.Sheet(AssetType.Prefab).SelectOne<Asset_Prefab>(path);
            if (ap == null)
            {
                return HashCode.Zero;
            }

            return ap.guid;
        }

        /// <summary>
        /// Read and Load differ only in which UnityAsset task method they call.
        /// </summary>
        public static IAssetTask<T> Read<T>(string file, AssetLife life = AssetLife.SceneLife) where T : Object
        {
            AssetType type = AssetTypeUtils.GetType<T>();
            UnityAsset<T> ua = AssetDB.instance.SelectOne(type, file) as UnityAsset<T>;
            if (ua == null)
            {
                throw new System.Exception(string.Format("{0} [{1} lost]", file, typeof(T)));
            }

            return ua.Read(life);
        }

        public static IAssetTask<T> Load<T>(string file, AssetLife life = AssetLife.SceneLife) where T : Object
        {
            AssetType type = AssetTypeUtils.GetType<T>();
            UnityAsset<T> ua = AssetDB.instance.SelectOne(type, file) as UnityAsset<T>;
            if (ua == null)
            {
                throw new System.Exception(string.Format("{0} [{1} lost]", file, typeof(T)));
            }

            return ua.Load(life);
        }

        /// <summary>
        /// T is used only in the error text. The asset always comes from the UnityAsset sheet as a
        /// ScriptableObject task.
        /// </summary>
        public static IAssetTask<ScriptableObject> LoadAsset<T>(string file, AssetLife life = AssetLife.SceneLife)
            where T : ScriptableObject
        {
            UnityAsset<ScriptableObject> ua =
                AssetDB.instance.SelectOne(AssetType.UnityAsset, file) as UnityAsset<ScriptableObject>;
            if (ua == null)
            {
                throw new System.Exception(string.Format("{0} [{1} lost]", file, typeof(T)));
            }

            return ua.Load(life);
        }

        /// <summary>
        /// Although declared last, this field is initialised with the class, before any static
        /// method runs.
        /// </summary>
        private static AddressIndexer s_address_book = new AddressIndexer();
    }
}
