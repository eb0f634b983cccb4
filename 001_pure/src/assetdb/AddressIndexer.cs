/*
 * Resolves an asset address to a file path for one asset type. A key that already starts with
 * "Assets/" is returned unchanged. Any other key is looked up in a per-type name dictionary, which
 * is built from the matching AssetDB sheet on first use and then kept for the life of the indexer.
 * Only the four types in _runtimes have a cache, and any other type throws. When two assets share
 * a name, the first one read from the sheet wins, and the clash is logged only for names whose
 * lower-cased form starts with a listed prefix.
 */
using System;
using System.Collections.Generic;
using pure.utils.debug;

namespace pure.assetdb
{
    internal class AddressIndexer
    {
        /// <summary>
        /// Duplicated names are reported only when their lower-cased form starts with one of these.
        /// Matching is a plain StartsWith, so both "iconX" and "icon3dX" match.
        /// </summary>
        private static readonly string[] check_prefix = { "icon3d", "icon", "rp", "ep" };

        /// <summary>
        /// There is one cache per supported type. tryget_runtime scans this array in order, so a
        /// type that is missing here makes find_assetdb throw.
        /// </summary>
        private readonly RuntimeCache[] _runtimes =
        {
            new RuntimeCache { type = AssetType.Prefab },
            new RuntimeCache { type = AssetType.Audio },
            new RuntimeCache { type = AssetType.Sprite },
            new RuntimeCache { type = AssetType.UnityAsset },
        };

        public bool Find(AssetType t, string key, out string url)
        {
            // A null or empty key gives an empty url and false.
            if (string.IsNullOrEmpty(key))
            {
                url = string.Empty;
                return false;
            }

            // Full project paths skip the dictionary, so they resolve even for types that have no
            // cache.
            if (key.StartsWith("Assets/"))
            {
                url = key;
                return true;
            }

            return find_assetdb(t, key, out url);
        }

        private static bool should_check_conflict(string str)
        {
            foreach (string prefix in check_prefix)
            {
                if (str.StartsWith(prefix))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the cache whose type matches. When none does, it returns null and false.
        /// </summary>
        private bool tryget_runtime(AssetType type, out RuntimeCache cache)
        {
            foreach (RuntimeCache c in _runtimes)
            {
                if (c.type == type)
                {
                    cache = c;
                    return true;
                }
            }

            cache = null;
            return false;
        }

        private bool find_assetdb(AssetType t, string key, out string url)
        {
            url = string.Empty;
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            if (key.StartsWith("Assets/"))
            {
                url = key;
                return true;
            }

            if (!tryget_runtime(t, out RuntimeCache cache))
            {
                throw new Exception(string.Format("{0} is not support element", t));
            }

            // The slot stays null until the first lookup for this type. Once built from
            // AssetDB.instance it is never refreshed; AssetUtils.ResetAddressBook replaces the
            // whole indexer instead.
            Dictionary<string, Asset> slot = cache.slot;
            if (slot == null)
            {
                slot = new Dictionary<string, Asset>();
                foreach (Asset asset in AssetDB.instance.Sheet(cache.type))
                {
                    string name = asset.name;
                    // The first asset with a name wins. For example, two assets named "icon_a"
                    // keep the first file, and both files are logged.
                    if (!slot.TryGetValue(name, out Asset existing))
                    {
                        slot.Add(name, asset);
                    }
                    else if (should_check_conflict(name.ToLower()))
                    {
                        GlobalLogger.Error(string.Format("{0} key {1} conflict \r\n {2} ={3} ", t, name,
                            existing.file, asset.file));
                    }
                }

                cache.slot = slot;
            }

            // The lookup is exact and case-sensitive, because the dictionary uses the default
            // comparer. Only the conflict check lower-cases the name.
            if (slot.TryGetValue(key, out Asset found))
            {
                url = found.file;
                return true;
            }

            return false;
        }

        private class RuntimeCache
        {
            internal AssetType                 type;
            internal Dictionary<string, Asset> slot;
        }
    }
}
