/*
 * Loads one prefab GameObject as a coroutine, keyed by address or by guid hash. The fetch step
 * resolves the key to a file path in _file. Load or Read then gets the matching asset task from
 * AssetUtils, waits for it, and stores its asset in prefab. error is simply the inverse of prefab
 * being set. With warn on, resolve and load failures are logged; otherwise they are silent and the
 * caller must check prefab or error.
 */
using System.Collections;
using JetBrains.Annotations;
using pure.utils.debug;
using pure.utils.mathTools;
using UnityEngine;

namespace pure.assetdb
{
    public class PrefabLoader
    {
        private readonly bool _warn;
        /// <summary>
        /// Set by fetch_asset and then read by internal_load or internal_reader within the same
        /// call.
        /// </summary>
        private string _file;
        public GameObject prefab { get; private set; }

        public bool error
        {
            // Uses Unity's bool check, so a destroyed prefab also counts as an error.
            get { return !prefab; }
        }

        [PublicAPI]
        public PrefabLoader(bool warn)
        {
            _warn = warn;
            prefab = null;
        }

        public PrefabLoader() : this(false)
        {
        }

        /// <summary>
        /// String keys go through the address book, so both a full "Assets/" path and a registered
        /// name resolve.
        /// </summary>
        private bool fetch_asset(string def)
        {
            return AssetUtils.AddressToPath<GameObject>(def, out _file);
        }

        /// <summary>
        /// An empty hash or an unknown one gives an empty path, which is reported as failure.
        /// </summary>
        private bool fetch_asset(HashCode def)
        {
            _file = AssetUtils.GUIDToPath<GameObject>(def);
            return !string.IsNullOrEmpty(_file);
        }

        public IEnumerator Load(string def, AssetLife life = AssetLife.SceneLife)
        {
            if (!fetch_asset(def))
            {
                if (_warn)
                {
                    GlobalLogger.Error(def + " is not prefab");
                }

                // On failure, prefab keeps whatever it held before, which is null for a fresh
                // loader.
                yield break;
            }

            IEnumerator it = internal_load(life);
            while (it.MoveNext())
            {
                yield return null;
            }
        }

        public IEnumerator Load(HashCode def, AssetLife life = AssetLife.SceneLife)
        {
            if (!fetch_asset(def))
            {
                if (_warn)
                {
                    GlobalLogger.Error(string.Format("{0} is not prefab", def));
                }

                yield break;
            }

            IEnumerator it = internal_load(life);
            while (it.MoveNext())
            {
                yield return null;
            }
        }

        private IEnumerator internal_load(AssetLife life)
        {
            // AssetUtils.Load throws when _file is not a GameObject UnityAsset in the DB, and the
            // exception ends this enumeration.
            IAssetTask<GameObject> loader = AssetUtils.Load<GameObject>(_file, life);

            while (!loader.isDone)
            {
                yield return null;
            }

            prefab = loader.asset;
            if (!prefab && _warn)
            {
                GlobalLogger.Error(string.Format("prefab load error at {0}", _file));
            }
        }

        /// <summary>
        /// Mirrors Load, but waits on the task returned by AssetUtils.Read.
        /// </summary>
        public IEnumerator Read(string def, AssetLife life = AssetLife.SceneLife)
        {
            if (!fetch_asset(def))
            {
                if (_warn)
                {
                    GlobalLogger.Error(def + " is not prefab");
                }

                yield break;
            }

            IEnumerator it = internal_reader(life);
            while (it.MoveNext())
            {
                yield return null;
            }
        }

        public IEnumerator Read(HashCode def, AssetLife life = AssetLife.SceneLife)
        {
            if (!fetch_asset(def))
            {
                if (_warn)
                {
                    GlobalLogger.Error(string.Format("{0} is not prefab", def));
                }

                yield break;
            }

            IEnumerator it = internal_reader(life);
            while (it.MoveNext())
            {
                yield return null;
            }
        }

        private IEnumerator internal_reader(AssetLife life)
        {
            IAssetTask<GameObject> reader = AssetUtils.Read<GameObject>(_file, life);

            while (!reader.isDone)
            {
                yield return null;
            }

            prefab = reader.asset;
            if (!prefab && _warn)
            {
                GlobalLogger.Error("prefab [" + _file + "] internal_reader fail");
            }
        }
    }
}
