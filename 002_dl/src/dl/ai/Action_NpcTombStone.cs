/*
 * Places or removes a tombstone prefab on an entity found by id, optionally with a countdown
 * label. Execute attaches aux_display_prefab when action is 1 and, for any other value, detaches
 * every such helper from that entity. Enter records the entity's position and yaw, then Tick runs
 * the load coroutine. That coroutine spawns the prefab and, if label is set, loads the label
 * prefab and attaches a BossReviveLabel bound to duetime. After loading ends, the helper detaches
 * itself once now reaches duetime, and Exit removes the label and pools the object.
 */
using game.ai.entity;
using game.manager;
using pure;
using pure.assetdb;
using pure.stateMachine;
using pure.utils.memory;
using pure.utils.mathTools;
using System.Collections;
using UnityEngine;
using XLua;

using pure.ticker;
using dl.entity;
using pure.lua;



namespace dl.ai
{
    [GCOptimize, LuaCallCSharp, pure.lua.LuaNameSpace]
    public struct Action_NpcTombStone
    {
        public long id;
        public HashCode prefab;
        public int action;
        public long duetime;
        public string label;
        //执行
        public void Execute()
        {
            var entity =  EntityManager.Find<IModelEntity>(id);
            if (entity == null)
                return;

            if (action == 1)
            {
                aux_display_prefab aux = new aux_display_prefab(){vo = this};
                entity.Attach(aux);
            }
            else
            {
                entity.DetachAll<aux_display_prefab>();
            }
        }

        class aux_display_prefab : IAuxInternalTick
        {
            public Action_NpcTombStone vo;
            IModelEntity _entity;

            /// <summary>
            /// Captured in Enter, so the tombstone stays where the entity stood when it was
            /// attached, even if the entity moves later.
            /// </summary>
            Vector3 _position;
            float _orient;

            GameObject _go;
            IEnumerator _process;
            LabelBase _label;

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
                _go.transform.position = _position;
                // Only the entity's orientation is applied, as a rotation about the vertical axis.
                _go.transform.rotation = Quaternion.Euler(0, _orient, 0);
                _go.SetActive(true);

                if (!string.IsNullOrEmpty(vo.label))
                {
                    // The same loader is reused, so the check below refers to the label prefab; if
                    // the tombstone prefab failed earlier, this step is never reached.
                    process = loader.Load(vo.label, AssetLife.SceneLife);
                    while (process.MoveNext())
                        yield return null;
                    if (!loader.prefab)
                        yield break;

                    _label = new dl.entity.label.BossReviveLabel(loader.prefab, vo.duetime);
                    _entity.Attach(_label);
                }
            }

            void IAuxiliary.Enter()
            {
                // SetEntity must have run before Enter, because _entity is read here.
                _position = _entity.position;
                _orient = _entity.orientation;
                _process = load();
            }

            void IAuxiliary.Exit()
            {
                if(_label!=null)//魔物墓碑可能没有弹出标签,因此不一定有时间标签
                {
                    _entity.Detach(_label);
                }
                if (_go)
                {
                    GameObjectPool.Back(_go);
                    _go = null;
                }
            }

            void ITicker.Tick(double now)
            {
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
