/*
 * Loads a prefab from asset and places an instance of it under this object. OnEnter only prepares
 * the load; each Render call advances it one step until the instance is created. OnExit destroys
 * the instance, releases the asset's scene-life hold and asks Unity to unload unused assets.
 */
using System.Collections;
using JetBrains.Annotations;
using pure.assetdb;
using pure.utils.debug;
using pure.utils.memory;
using UnityEngine;

namespace game.ui
{
    public abstract class SpaceExtra_Dll : MonoBehaviour
    {
        public AssetPtr asset;
        public bool instantLoad;

        private IEnumerator _loading;
        private GameObject _inst;

        /// <summary>
        /// Nothing loads until Render starts driving the iterator.
        /// </summary>
        public void OnEnter() { _loading = load(); }

        private IEnumerator load()
        {
            var loader = new PrefabLoader();
            // instantLoad selects loader.Read instead of loader.Load.
            var it = instantLoad ? loader.Read(asset, AssetLife.SceneLife) : loader.Load(asset, AssetLife.SceneLife);
            while (it.MoveNext()) yield return null;

            // A missing prefab logs the asset's file name and ends the load without an instance.
            if (!loader.prefab)
            {
                GlobalLogger.Error(asset.file + " lost");
                yield break;
            }

            _inst = Instantiate(loader.prefab);
            _inst.transform.SetParent(transform, false);
            _inst.transform.localPosition = Vector3.zero;
            GameObjectUtils.SetActive(_inst, true);
        }

        public void Render()
        {
            // One step per call; the iterator is dropped once it finishes.
            if (_loading != null && !_loading.MoveNext()) _loading = null;
        }

        public void OnExit()
        {
            if (_inst) GameObjectUtils.DestroyImmediate(_inst);
            var asset = AssetDB.instance.SelectOne<Asset_Prefab>(AssetType.Prefab, this.asset);
            asset?.ReleaseAsset(AssetLife.SceneLife);
            _inst = null;
            // Runs on every exit, whether or not anything was loaded.
            Resources.UnloadUnusedAssets();
        }
    }
}
