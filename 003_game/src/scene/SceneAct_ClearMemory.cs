/*
 * Scene-state action that waits until no asset loads are pending, then clears scene-life pools,
 * scene objects and coroutines. It then saves `AssetDB` if dirty and calls the Lua `levelLoaded`
 * callback. The work runs as a coroutine held by the `RpxProgress` context, stepped once per
 * `OnUpdate`.
 */
using System;
using System.Collections;
using pure.assetdb;
using pure.behavior;
using pure.lua;
using pure.stateMachine.machine;
using pure.utils.memory;

namespace game.scene
{

    public class SceneAct_ClearMemory : CpxAction
    {

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            SceneEntity scene = input.GetEntity<SceneEntity>();
            scene.Print("SceneAct_ClearMemory OnStart");
            GetContext<RpxProgress>(input).Start(process());
        }

        static IEnumerator process()
        {
            // The purge waits a frame at a time until pending loads finish, so it runs only after
            // they complete.
            while (Asset.loadingCount > 0)
                yield return null;
            GameObjectPool.ClearPool(LifeMode.SceneLife);
            
            GameObjectPool.PurgePool(LifeMode.SceneLife);
            
            GameObjectUtils.DestroySceneLifeObject();
            RuntimeObject.Destory();
            pure.utils.task.CoroutineTask.StopCoroutine(LifeMode.SceneLife);

            AssetDB.SaveIfDirty();
            // When no `levelLoaded` callback is set, nothing is called.
            LuaManager.levelLoaded?.Action();
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return GetContext<RpxProgress>(input).MoveNext();
        }

    }
}
