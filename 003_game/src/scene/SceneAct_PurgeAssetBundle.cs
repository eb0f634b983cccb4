/*
 * Scene-state action that, once no asset loads are pending, frees scene-life `AssetDB` memory,
 * clears residual bundles, and runs the Lua and .NET garbage collectors in a single pass. The
 * coroutine is stepped by the `RpxProgress` context on each update.
 */
using game.ai.entity;
using pure.assetdb;
using pure.lua;
using pure.stateMachine.machine;
using System;
using System.Collections;
using System.Collections.Generic;
namespace game.scene
{
    public class SceneAct_PurgeAssetBundle : CpxAction
    {
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            SceneEntity scene = input.GetEntity<SceneEntity>();
            scene.Print("SceneAct_PurgeAssetBundle OnStart");
            GetContext<RpxProgress>(input).Start(process());
        }

        protected override pure.behavior.BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return GetContext<RpxProgress>(input).MoveNext();
        }
        static IEnumerator process()
        {
            while (true)
            {
                // The check runs each step, and the purge happens in the same step in which the
                // loading count reaches zero, then the loop exits.
                if (Asset.loadingCount == 0)
                {
                    AssetDB.FreeMemory(AssetLife.SceneLife);
                    SceneResidualBundles.Clear();
                    LuaManager.GC();
                    GC.Collect();
                    break;
                }
                yield return null;
            }

        }
    }
}
