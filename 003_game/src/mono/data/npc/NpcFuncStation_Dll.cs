/*
 * Marks a station point. Once its own NPC entity awakes, it registers with StationManager, and
 * OnDestroy removes it again. enter turns an arriving entity to the station's yaw and moves it to
 * a random spot in range. Both enter and pass then run the first QuickMoveAction whose mode
 * matches, or call the Lua callback directly when none matches.
 */
using XLua;
using System.Collections.Generic;

using pure.stateMachine;
using UnityEngine;
using pure.database.kv;
using pure.ticker;
using game.ai.entity;
using game.ai.scenetree;
using pure.utils.memory;
using game.manager;
using game.ai.auxliliary;
using game.lua;
using game.mono.mono;
using game.mono.range;
using pure.refactor;
using pure.utils.mathTools;

namespace game.mono.data.npc
{
    public abstract class NpcFuncStation_Dll : NpcFuncData , IEntityWatcher
    {
        // 在资源初始化时设置
        public int stationId;
        
        public Range_Data range;
        
        // 额外信息
        // 当前实体 , lua function of exit 
        [SerializeField]
        private QuickMoveAction[] _actions;
        public QuickMoveAction[] action 
        {
            get => _actions;
            set => _actions = value;
        } 
        
        public IModelEntity entity { get; private set; }
        /// <summary>
        /// Returns -1 until OnEntityAwake has assigned the entity.
        /// </summary>
        public long npcId => entity != null ? entity.id : -1;

        /// <summary>
        /// Unlike enter, this leaves the entity's position alone and only looks for Exit actions.
        /// </summary>
        internal void pass(IModelEntity en , LuaFunction call)
        {
            use_station(en , call , QuickMoveAction.Mode.Exit);
        }

        internal void enter(IModelEntity en, LuaFunction call)
        {
            en.orientation = transform.eulerAngles.y;
            en.MoveTo(random_position());
            
            use_station(en , call , QuickMoveAction.Mode.Enter);
        }

        /// <summary>
        /// Picks a point around the station's own entity, so it needs OnEntityAwake to have run. A
        /// point closer than radius + 0.5 horizontally is pushed further out along the same
        /// direction. Example: radius 0.5 gives a limit of 1.0, so a point 0.4 away ends up 1.4
        /// away.
        /// </summary>
        internal Vector3 random_position()
        {
            var cur = entity.position;
            Vector3 target = this.range.GetRandomPosition(cur);

            float lenLimite = entity.radius + 0.5f;
            var toV = target - cur;
            if (VectorMath.ToVec2(toV).magnitude < lenLimite)
            {
                target += toV.normalized * lenLimite;
            }

            return target;
        }
        
        /// <summary>
        /// Only the first action whose mode flags overlap is attached, with the callback passed to
        /// it. When none overlaps, the callback, if one was given, is invoked with true straight
        /// away.
        /// </summary>
        void use_station(IComplexEntity en , LuaFunction call , QuickMoveAction.Mode mode)
        {
            for (int i = 0; i < _actions.Length; i++)
            {
                if ((_actions[i].mode & mode) != 0)
                {
                    en.Attach(new Aux_QuickMove(_actions[i] , call));
                    return;
                }
            }
            
            call?.Action(true);
        }
        
        public override int funcType => 200;

        protected void OnDestroy()
        {
            StationManager.Remove(this);
            entity = null;
        }

        void IEntityWatcher.OnEntityAwake(IModelEntity en)
        {
            StationManager.Add(this);
            entity = en;
        }
    }
}
