// Stand-in for the Unity engine: AssetBundle read from a file or bytes (no content decoding; assets built by code are added by path with AddContent and served by any loaded bundle)
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
        static readonly Dictionary<string, Object> s_content = new Dictionary<string, Object>();
        byte[] m_bytes;

        internal static AssetBundle Open(string name, byte[] bytes)
        {
            foreach (var b in s_loaded)
                if (b.name == name)
                    return null;
            var bundle = new AssetBundle { name = name, m_bytes = bytes };
            s_loaded.Add(bundle);
            return bundle;
        }

        public static AssetBundle LoadFromFile(string path)
        {
            return File.Exists(path) ? Open(path, File.ReadAllBytes(path)) : null;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            // Completes at once, unlike Unity's background load.
            var req = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
            req.Complete();
            return req;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            return s_loaded.ToArray();
        }

        public static void AddContent(string name, Object asset)
        {
            s_content[name] = asset;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            // Served from the shared AddContent table, not this bundle's bytes.
            return s_content.TryGetValue(name, out var o) ? o as T : null;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var req = new AssetBundleRequest { asset = LoadAsset<T>(name) };
            req.Complete();
            return req;
        }

        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object
        {
            // Always empty here; Unity gives every asset of that type.
            var req = new AssetBundleRequest { allAssets = new Object[0] };
            req.Complete();
            return req;
        }

        /// <summary>
        /// Ignores the flag; Unity then also destroys loaded assets.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            s_loaded.Remove(this);
            m_bytes = null;
            Destroy(this);
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public Object[] allAssets { get; internal set; }
    }
}
