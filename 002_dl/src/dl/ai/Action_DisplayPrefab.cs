/*
 * Shows a prefab at a fixed world position until an absolute due time by attaching a ticking
 * helper to the scene's follow target. Execute copies the struct into aux_display_prefab and
 * attaches it. Enter starts the load coroutine, and Tick advances that coroutine by one step per
 * tick. After loading ends, the helper detaches itself once now reaches duetime, and Exit returns
 * the spawned object to the pool.
 */
using game.ai.entity;
using game.manager;
using pure;
using pure.assetdb;
using pure.stateMachine;
using pure.utils.memory;
using pure.utils.mathTools;
using XLua;
using pure.ticker;
using System.Collections;
using pure.lua;
using UnityEngine;

namespace dl.ai
{
    [GCOptimize, LuaCallCSharp, pure.lua.LuaNameSpace]
    public struct Action_DisplayPrefab
    {
        public HashCode prefab;
        public Vector3 position;
        public long duetime;
        //执行
        public void Execute()
        {
            // Only a follow target that is an IModelEntity can host the helper; if there is none,
            // the call does nothing.
            var host = SceneCenter.followTarget as IModelEntity;
            if (host == null)
                return;
            // vo is a copy of this struct, so later changes to the caller's value do not reach the
            // helper.
            aux_display_prefab aux = new aux_display_prefab(){vo = this};
            host.Attach(aux);
        }

        class aux_display_prefab : IAuxInternalTick
        {
            public Action_DisplayPrefab vo;
            IModelEntity _entity;

            GameObject _go;
            IEnumerator _process;
            

            public void SetEntity(IEntity entity) {
                _entity = (IModelEntity)entity;
                
            }

            IEnumerator load()
            {
                var loader = new PrefabLoader();
                var process = loader.Load(vo.prefab, AssetLife.SceneLife);
                while (process.MoveNext())
                    yield return null;
                if (!loader.prefab)
                    yield break;

                _go = GameObjectPool.Get(loader.prefab, LifeMode.SceneLife);
                _go.transform.SetParent(global::game.manager.SceneCenter.root.transform);
                // The position is set after parenting and in world space, so vo.position is a
                // world coordinate.
                _go.transform.position = vo.position;
                _go.SetActive(true);
            }

            void IAuxiliary.Enter()
            {
                _process = load();
            }

            void IAuxiliary.Exit()
            {
                if (_go)
                {
                    GameObjectPool.Back(_go);
                    _go = null;
                }
            }

            void ITicker.Tick(double now)
            {
                // Loading advances one step per tick. If the prefab is missing, the coroutine
                // still ends, so the helper waits for duetime without showing anything.
                if (_process != null && !_process.MoveNext())
                    _process = null;
                if (_process != null)
                    return;

                if (now < vo.duetime)
                    return;

                _entity.Detach(this);
            }
        }
    }
}
