/*
 * Shows a skill-name prefab on the UI layer named Base for a set duration, attached to the entity
 * whose id is given. Execute wraps the struct in aux_skillname. Enter records the start time and
 * starts loading, and Tick advances the load one step per tick. Once loading ends, Tick detaches
 * the helper after duration has passed since Enter, and Exit returns the object to the pool.
 */
using System.Collections;
using XLua;
using UnityEngine;
using game.ai.entity;
using pure.stateMachine;
using pure.utils.memory;
using pure.utils.mathTools;
using pure.assetdb;
using game.manager;
using game.mediator;
using pure.ticker;

namespace dl.ai
{
    [GCOptimize, LuaCallCSharp, pure.lua.LuaNameSpace]
    public struct Action_SkillName
    {
        public HashCode prefab;
        public float duration;
        public long id;//谁使用技能

        [pure.lua.LuaNameSpace]
        public void Execute()
        {
            var host = EntityManager.Find<IModelEntity>(id);
            if (host == null)
                return;
            host.Attach(new aux_skillname(this));
        }

        class aux_skillname : IAuxInternalTick
        {
            IModelEntity _entity;
            IEnumerator _process;
            double _startTime;

            Action_SkillName _vo;
            GameObject _go;

            public aux_skillname(Action_SkillName v)
            {
                _vo = v;
            }

            public void SetEntity(IEntity entity) {
                _entity = (IModelEntity)entity;
            }

            void IAuxiliary.Enter()
            {
                // Timing starts here rather than when loading finishes, so load time counts
                // against duration.
                _startTime = game.lua.BridgeCallLua.GetSystemTime();
                _process = load();
            }

            void IAuxiliary.Exit()
            {
                if(_go)
                {
                    GameObjectPool.Back(_go);
                    _go = null;
                }
            }

            IEnumerator load()
            {
                var loader = new PrefabLoader();
                var process = loader.Load(_vo.prefab, AssetLife.SceneLife);
                while (process.MoveNext())
                    yield return null;
                if (!loader.prefab)
                    yield break;

                _go = GameObjectPool.Get(loader.prefab, LifeMode.SceneLife);
                // worldPositionStays is false, so the prefab keeps its own local position,
                // rotation and scale under the layer.
                _go.transform.SetParent(CanvasManager.uiGroup.GetLayerByName("Base").transform, false);
                _go.SetActive(true);
            }

            void ITicker.Tick(double now)
            {
                if (_process != null)
                {
                    if (!_process.MoveNext())
                        _process = null;
                }

                if (_process != null)
                    return;

                // For example, with _startTime 100 and duration 3, a tick at now 102 keeps the
                // object and a tick at now 103 detaches it, provided loading has ended.
                if (now - _startTime < _vo.duration)
                    return;

                _entity.Detach(this);
            }
        }
    }
}
