/*
 * Shows the loading bar only when the remote version is higher. It loads the prefab named in
 * loaderBar, places an instance under root, and finds its float progress field. It stores the
 * object, the field and the prefab asset on the loader so cleanup can destroy and release them.
 * Every missing piece simply ends the step without an error.
 */
using System.Collections;
using pure.ui;
using pure.utils.memory;
using UnityEngine;

namespace pure.assetdb
{
    internal class AppAot_LoadBar : AppAotTask
    {
        internal override IEnumerator Start()
        {
            if (!entity.remoteHigh)
            {
                yield break;
            }

            string file = entity.loaderBar.prefab;
            if (string.IsNullOrEmpty(file))
            {
                yield break;
            }

            PrefabLoader loader = new PrefabLoader();
            IEnumerator it = loader.Load(file, AssetLife.SceneLife);
            while (it.MoveNext())
            {
                yield return null;
            }

            if (!loader.prefab)
            {
                yield break;
            }

            entity.go = Object.Instantiate(loader.prefab);
            // When a bar path is set, the field is looked up on that child; otherwise it is looked
            // up on the root object. Either way bar may end up null.
            if (!string.IsNullOrEmpty(entity.loaderBar.bar))
            {
                Transform node = entity.go.transform.Find(entity.loaderBar.bar);
                entity.bar = node ? node.GetComponent<IValueField<float>>() : null;
            }
            else
            {
                entity.bar = entity.go.transform.GetComponent<IValueField<float>>();
            }

            entity.go.transform.SetParent(entity.root.transform, false);
            // Stored so that cleanup can release the prefab with SceneLife, the same life it was
            // loaded with.
            entity.asset = AssetDB.instance.Sheet(AssetType.Prefab).SelectOne<Asset_Prefab>(file);
            GameObjectUtils.SetActive(entity.go, true);
        }
    }
}
