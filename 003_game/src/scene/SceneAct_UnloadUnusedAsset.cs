/*
 * Scene-state action that calls `Resources.UnloadUnusedAssets` no more than once per configured
 * number of minutes. It waits for pending asset loads before unloading. The coroutine is stepped
 * by the `RpxProgress` context on each update.
 */
using pure.assetdb;
using pure.behavior;
using pure.stateMachine.machine;
using pure.utils.debug;
using pure.utils.memory;
using System.Collections;
using UnityEngine;
namespace game.scene
{
    public class SceneAct_UnloadUnusedAsset : CpxAction
    {
        /// <summary>
        /// Static, so the interval is measured across every instance of this action; it starts at
        /// 0.
        /// </summary>
        static float unload_time = 0;
        public float unloadUnsedAssetsInterval;
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            SceneEntity scene = input.GetEntity<SceneEntity>();
            scene.Print("SceneAct_UnloadUnusedAsset OnStart");
            GetContext<RpxProgress>(input).Start(process());
        }


        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return GetContext<RpxProgress>(input).MoveNext();
        }
        IEnumerator process()
        {
            float now = Time.unscaledTime;
            // The interval is in minutes. Example: interval 5, last unload at 100 s, now 350 s;
            // 250 < 300, so this run is skipped. On the first run, it is skipped until unscaled
            // time reaches interval × 60.
            if (now - unload_time < unloadUnsedAssetsInterval * 60f)
                yield break;
            // The time is recorded before waiting on loads, so a later run inside the interval
            // skips even if this one is still waiting.
            unload_time = now;
            while (true)
            {
                if (Asset.loadingCount == 0)
                {
                    // The flag stays true for the whole asynchronous unload and is reset when it
                    // finishes.
                    MemoryResourcePrint.unloading = true;
                    AsyncOperation opt = Resources.UnloadUnusedAssets();
                    while (!opt.isDone)
                    {
                        yield return null;
                    }
                    MemoryResourcePrint.unloading = false;
                    break;
                }
                // An error is logged on every frame that loads are still pending.
                GlobalLogger.Error(string.Format("unload assets: asset = {0}",
                  Asset.loadingCount.ToString()));
                yield return null;
            }
        }
    }
}
