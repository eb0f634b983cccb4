/*
 * Sets up an NPC in the scene. OnSceneStart adds it to a static list and hides its body. Make then
 * builds a CharacterEntity from the body's transform and physicData, attaches the auxiliaries and
 * the optional extras, registers the entity with EntityManager, initializes it, and finally
 * applies any NpcAwaker_Dll on the same GameObject. Release only drops the entity reference, so
 * Make can build a new one later.
 */
using System.Collections.Generic;
using UnityEngine;

using pure.stateMachine.machine;
using pure.utils.debug;
using pure.utils.memory;
using pure.refactor;

using XLua;

using game.mono.mono;
using game.mono.interfaces;
using game.mono.ai;
using game.mono.range;
using game.ui;
using game.manager;
using game.ai.scenetree;
using game.ai.entity;
using game.ai.personality;
using game.ai.auxliliary;

namespace game.mono.data.npc
{
    public abstract class NpcInstance_Dll : MonoBehaviour , IAwaker , IEntityRetriver
    {
        /// <summary>
        /// Holds every instance that passed OnSceneStart, in the order they registered. Only
        /// EntityManager's ClearCallback empties it.
        /// </summary>
        private static readonly List<NpcInstance_Dll> m_npc_list;
        
        static NpcInstance_Dll()
        {
            m_npc_list = new List<NpcInstance_Dll>();
            EntityManager.ClearCallback += m_npc_list.Clear;
        }

        /// <summary>
        /// A linear search that returns the first registered instance whose npcData has the id. If
        /// several share an id, the earliest one wins.
        /// </summary>
        public static bool TryGet(int npcId, out NpcInstance_Dll npc)
        {
            npc = null;
            foreach (var n in m_npc_list)
            {
                if (n.npcData.npcId == npcId)
                {
                    npc = n;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on the long component id, which Make also gives the entity as entity.id.
        /// </summary>
        public static bool TryGetInstance(long instId, out NpcInstance_Dll npc)
        {
            npc = null;
            foreach (var n in m_npc_list)
            {
                if (n.id == instId) {
                    npc = n;
                    return true;
                }
            }
            return false;
        }
        
        [ComponentGUID(ComponentGUIDAttribute.Mode.Long)]
        public long id; 
        
        // 注入 活动方式 ， 决定了渲染方式
        public NpcType npcType = NpcType.Npc;
        public ActivateMode amode = ActivateMode.Server;
        
        public NpcData_Dll npcData;
        
        // 行为树
        public SourceThink[] thinks = new SourceThink[0];
        public SourceScene[] actions = new SourceScene[0];
        public SourceBuff[] buffs = new SourceBuff[0];

        public NpcPropertyUnit[] properties = new NpcPropertyUnit[0];

        // 状态机 => 与tree之间可以动态替换
        public MachineSource machineData;
        
        // 协助行为
        public AssistData assist = new AssistData();
        
        // 掉落结构
        public NpcBag bag;
        
        // 附加物理结果
        public PhysicData_Dll physicData;
        
        // 说话结构 => dll 不好区分 . 直接使用泛型 ,  使用 mono 基类 
        public NpcDialogData_Dll speakData;
        
        
        // 开放某些范围的小地图
        public Range_Npc[] rangeSetting = new Range_Npc[0];
        

        // 地图 需要在entity中直接使用 ， 更新 直接不依赖 remot渲染与否
        public MapIconGenBase mapIcon;
        
        // 边框 与 范围
        // 渲染
        public SightData sight;
        
        /// <summary>
        /// Optional visual root. When it is unset, this GameObject is used instead, both for hiding
        /// and for the position, name and runtime id in Make.
        /// </summary>
        public GameObject body;
        
        // 可选
        public GameObject sidePosition;
        
        public NearbyData nearbyData;
        
        // npc 功能快
        // npc 附常数据
        public NpcFuncData[] extraDatas;
        
        // 栅栏
        public EscapeGroup_Dll escapeGroup;
        
        // 初始化数据
        public NpcInitData initData = new NpcInitData();
        
        // 全角度限制
        public RenderAngleLimite renderAngle;
        
        // 额外的comp
        public NpcLabel[] extraLabels = new NpcLabel[0];
        
        // 复活时间
        public float rebirthDuration = 0.0f;

        // 自动创建
        public bool autoCreate = true;

        /// <summary>
        /// Null until Make succeeds. While it is set, Make does nothing.
        /// </summary>
        public IModelEntity entity { get; set; }


        /// <summary>
        /// Without npcData, the instance is neither registered nor hidden, so TryGet cannot find
        /// it.
        /// </summary>
        public void OnSceneStart()
        {
            if (!npcData)
            {
                GlobalLogger.Error($"{name} has no npcData");
                return;
            }
            m_npc_list.Add(this);
            GameObjectUtils.SetActive((body ? body : gameObject), false);
        }

        public void Release()
        {
            entity = null;
        }

        /// <summary>
        /// Needs both npcData and physicData. A missing one is logged, and no entity is created.
        /// </summary>
        public void Make()
        {
            if (entity != null) return;

            if (!npcData)
            {
                GlobalLogger.Error($"{name} has no npcData");
                return;
            }

            if (!physicData)
            {
                GlobalLogger.Error($"{name} has no physicData");
                return;
            }
            
            var body = this.body ? this.body : gameObject;
            // The starting yaw comes from the body's transform, runtimeId from the body
            // GameObject's instance id, and avoidance and relation from physicData and npcData.
            entity = new CharacterEntity()
            {
                id = this.id,
                orientation = body.transform.eulerAngles.y,
                name = body.name ,
                rvo = physicData.rvoData,
                relation = npcData.relation,
                runtimeId = body.GetInstanceID()
            };

            entity.MoveTo(body.transform.position);
            entity.speed = physicData.speed;
            entity.entityType = EntityType.Npc;

            if (sidePosition)
            {
                entity.Attach(new Aux_SidePosition(sidePosition.transform));
            }
            
            // The chained Set calls give Aux_Npc this instance, initData and npcData.
            entity.Attach(new Aux_Npc()).Set(this).Set(initData).Set(npcData);
            
            entity.Attach(new Aux_Physic()); // 物理组件
                
            // The runtime controller gets this GameObject's instance id, not the body's, and is
            // switched to the controller of machineData.
            if (machineData)
            {
                // 状态机仅以 绝对组件为准
                CpxController con = machineData.GetControl();
                entity.runtimeController.instanceID = gameObject.GetInstanceID();
                entity.runtimeController.ChangeSource(con);
            }

            // npc 对话组件
            if (speakData)
            {
                entity.Attach(speakData);
            }

            // extra components
            if (extraDatas != null && extraDatas.Length != 0)
            {
                for (int i = 0; i < extraDatas.Length; i++)
                {
                    var nd = extraDatas[i];
                    // A null entry is logged and skipped, and the rest still add their labels.
                    if(!assert_npcfunc(nd)) continue;
                    
                    nd.AddLabel(entity);
                }
            }

            if (mapIcon)
            {
                entity.mapGenerator = mapIcon;
                MapManager.Add(entity);
            }

            


            // The entity is registered before Initialize. The awaker runs last, so its mode,
            // visibility and interactivity are written after initialization.
            EntityManager.Add(entity);
            entity.Initialize();

            var npcAwaker = GetComponent<NpcAwaker_Dll>();
            if(npcAwaker) npcAwaker.Setup(entity);
        }
        
        /// <summary>
        /// The first IRendererFactory found in the children builds the renderer. Otherwise a
        /// SingleRenderer wraps go and the first Animator under it.
        /// </summary>
        public IModelRenderer CreateRenderer(GameObject go , bool clearObjectAsDisposed)
        {
            var factory = GetComponentInChildren<IRendererFactory>();
            if (factory != null)
            {
                return factory.Create(go , clearObjectAsDisposed);
            }

            return new SingleRenderer(go, go.GetComponentInChildren<Animator>()) { clearObjectAsDisposed = clearObjectAsDisposed};
        }

        private bool assert_npcfunc(NpcFuncData nd)
        {
            if (nd) return true;

            var errmsg = $"{name} extra data lost";
            // Passing the GameObject as context lets the Unity console link the error to this
            // instance.
            Debug.LogError(errmsg , this.gameObject);
            
            return false;
        }

        private void OnDestroy()
        {
            if(isDebuging) GlobalLogger.Warn(name + " disposed");
        }

        public bool isDebuging;
    }
}
