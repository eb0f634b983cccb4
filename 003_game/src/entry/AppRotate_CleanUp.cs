/*
 * Tears down what belongs to the old version before the switch. It waits for pending asset loads,
 * destroys the entrance object and resets the address book. It then clears panels, the log pool,
 * both object pools and shaders, and destroys the old database's assets. Finally it unloads unused
 * engine resources.
 */
using pure.assetdb;
using pure.utils.memory;
using System.Collections;

namespace game.entry
{
    class AppRotate_CleanUp : AppRotateTask
    {
        protected override IEnumerator Run()
        {
            // 等待资源加载完
            while (Asset.loadingCount > 0)
            {
                yield return null;
            }

            if (GameTask.entity.entrance)
            {
                UnityEngine.Object.DestroyImmediate(GameTask.entity.entrance);
                GameTask.entity.entrance = null;
            }

            AssetUtils.ResetAddressBook();

            // 退出prelogin流程
            mediator.PanelManager.Clear();
            ui.LogManager.ClearPool();

            // remove & clear
            pure.utils.memory.GameObjectPool.ClearPool(pure.utils.memory.LifeMode.SceneLife);
            pure.utils.memory.GameObjectPool.ClearPool(pure.utils.memory.LifeMode.LongLife);
            ShaderCollection.Clear();

            // 注销prefab
            AssetDB.instance.DestoryAssets();

            // Unloading comes after the releases above, so those objects are no longer referenced
            // when Resources.UnloadUnusedAssets runs.
            for (IEnumerator e = unload(); e.MoveNext();)
            {
                yield return e.Current;
            }
            isDone = true;
        }

        private static IEnumerator unload()
        {
            // The unloading flag is raised only while the engine's unload operation is in
            // progress.
            MemoryResourcePrint.unloading = true;
            UnityEngine.AsyncOperation opt = UnityEngine.Resources.UnloadUnusedAssets();
            while (!opt.isDone)
            {
                yield return null;
            }
            MemoryResourcePrint.unloading = false;
            pure.utils.memory.RuntimeObject.Destory();
        }
    }
}
