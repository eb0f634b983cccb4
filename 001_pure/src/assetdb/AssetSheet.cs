/*
 * Indexes the assets of one type twice: by string id, and by a non-empty HashCode guid when the
 * asset supplies one. Add is where an asset gets its db reference; it rejects duplicate ids, and
 * Remove keeps the guid index in step. Typed queries, copies and bulk calls walk the id map and
 * filter assets with a type test. Release, unload and destroy requests are forwarded to the assets
 * themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pure.utils;
using pure.utils.mathTools;
using pure.utils.memory;

namespace pure.assetdb
{
    public class AssetSheet : IEnumerable<Asset>
    {
        /// <summary>
        /// Receives both index maps and the requested capacity. Reserve does nothing while
        /// reserveCB is unset.
        /// </summary>
        public delegate void AssetMapReserveCallback(Dictionary<string, Asset> a, Dictionary<HashCode, Asset> b, int size);

        public static AssetMapReserveCallback reserveCB;

        private AssetDB _db;

        private readonly Dictionary<string, Asset>    _map   = new Dictionary<string, Asset>();
        private readonly Dictionary<HashCode, Asset> _guids = new Dictionary<HashCode, Asset>();

        public AssetType type { get; }

        internal AssetSheet(AssetType t, AssetDB mgt)
        {
            type = t;
            _db  = mgt;
        }

        public int size => _map.Count;

        public void Add(Asset asset)
        {
            // The first asset with a given id wins. A later duplicate is logged, is not added,
            // does not get its db set, and is not indexed by guid.
            if (!_map.TryGetValue(asset.id, out var exist))
            {
                asset.db = _db;
                _map.Add(asset.id, asset);
            }
            else
            {
                UnityEngine.Debug.LogError($"Table {type} Error: , Asset.id [{asset.id}] conflict \r\n{asset.file}\r\n" + exist.file);
                return;
            }

            // A guid is indexed only after the id was accepted. If the guid clashes, the error is
            // logged but the asset stays in the id map. It can then be found by id, while a guid
            // lookup still returns the earlier asset.
            if (asset.GetGuid(out var guid) && !guid.Empty())
            {
                if (!_guids.TryGetValue(guid, out exist))
                {
                    _guids.Add(guid, asset);
                }
                else
                {
                    UnityEngine.Debug.LogError($"Table {type} Error: , Asset.guid [{guid}] conflict \r\n{asset.file}\r\n" + exist.file);
                }
            }
        }

        public Asset SelectOne(string assetId)
        {
            _map.TryGetValue(assetId, out var a);
            return a;
        }

        /// <summary>
        /// Returns null both when the id is missing and when the stored asset is not a T.
        /// </summary>
        public T SelectOne<T>(string assetId) where T : class
        {
            if (_map.TryGetValue(assetId, out var a))
            {
                if (a is T t)
                {
                    return t;
                }
            }

            return default(T);
        }

        public Asset SelectOne(HashCode guid)
        {
            _guids.TryGetValue(guid, out var t);
            return t;
        }

        public T SelectOne<T>(HashCode guid) where T : class
        {
            if (_guids.TryGetValue(guid, out var t))
            {
                if (t is T t2)
                {
                    return t2;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Performs a linear scan and returns the first match in the id map's enumeration order, or
        /// null if nothing matches.
        /// </summary>
        public T SelectOne<T>(Func<T, bool> match) where T : class
        {
            foreach (var a in _map.Values)
            {
                if (a is T t && match(t))
                {
                    return t;
                }
            }

            return default(T);
        }

        /// <summary>
        /// The bottom-line life is forwarded unchanged. Assets that do not implement
        /// IReleasableAsset are skipped.
        /// </summary>
        internal void ReleaseAsset(AssetLife bottomline)
        {
            foreach (var res in _map.Values)
            {
                if (res is IReleasableAsset res2)
                {
                    res2.ReleaseAsset(bottomline);
                }
            }
        }

        internal void UnloadUnusedAssets()
        {
            foreach (var res in _map.Values)
            {
                if (res is IReleasableAsset res2)
                {
                    res2.UnloadIfNotUsed();
                }
            }
        }

        public T[] ToArray<T>() where T : class
        {
            // Collects matches in a temporary list. The array is copied out before the using block
            // disposes that list.
            using (var list = new RecycleListVO<T>())
            {
                var ls = list.list;
                foreach (var pair in _map.Values)
                {
                    if (pair is T val)
                    {
                        ls.Add(val);
                    }
                }
                return ls.ToArray();
            }
        }

        /// <summary>
        /// Appends to the given list without clearing it first.
        /// </summary>
        public void ToList<T>(List<T> list) where T : class
        {
            foreach (var pair in _map.Values)
            {
                if (pair is T val)
                {
                    list.Add(val);
                }
            }
        }

        public void ToArray<T>(ICollection<T> to) where T : class
        {
            foreach (var pair in _map.Values)
            {
                if (pair is T val)
                {
                    to.Add(val);
                }
            }
        }

        public void ForEach<T>(Action<T> act) where T : class
        {
            foreach (var pair in _map.Values)
            {
                if (pair is T val)
                {
                    act(val);
                }
            }
        }

        public bool Contains(string id)
        {
            return _map.ContainsKey(id);
        }

        public void Remove(string id)
        {
            if (!_map.TryGetValue(id, out var old))
            {
                return;
            }
            _map.Remove(id);
            // The guid entry is removed only if it points at this same asset. When two assets
            // clashed on a guid, the entry keeps pointing at the asset that was indexed first.
            if (old.GetGuid(out var guid) && !guid.Empty()
                && _guids.TryGetValue(guid, out var indexed) && ReferenceEquals(indexed, old))
            {
                _guids.Remove(guid);
            }
        }

        public void Reserve(int capacity)
        {
            if (reserveCB != null)
            {
                reserveCB(_map, _guids, capacity);
            }
        }

        public IEnumerator<Asset> GetEnumerator() { return _map.Values.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        
        public void DestoryAssets()
        {
            foreach (Asset asset in _map.Values)
            {
                asset.Destory();
            }
        }
    }

    /// <summary>
    /// Compares AssetType values directly and uses their integer value as the hash.
    /// </summary>
    internal class AssetTypeComparer : IEqualityComparer<AssetType>
    {
        public bool Equals(AssetType x, AssetType y) { return x == y; }

        public int GetHashCode(AssetType obj) { return (int) obj; }
    }
}
