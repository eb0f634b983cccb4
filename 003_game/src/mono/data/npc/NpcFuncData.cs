/*
 * The base for NPC function components. Each subclass fixes its own funcType. NpcInstance_Dll.Make
 * calls AddLabel for each entry to attach a head label to the entity.
 */
using UnityEngine;

using pure.assetdb;
using game.ai.entity;
using pure.stateMachine;

namespace game.mono.data.npc
{
    public abstract class NpcFuncData : MonoBehaviour
    {
        public int moduleId = -1;
        
        // 外观
        public GameObject headIcon;   // 图标
        
        // scene script
        public AssetPtr labelLua;
        
        
        public abstract int funcType { get; }

        public virtual bool useBody => false;       // 是否附载 头部
        /// <summary>
        /// True for types below 100 or exactly 600. For example, the shop (0) and forge (7) return
        /// true, and the station (200) returns false.
        /// </summary>
        public virtual bool useBackground => funcType < 100 || funcType == 600;

        public virtual void AddLabel(IModelEntity en)
        {
            if (!headIcon) return; // don't create label
            
            // The label is tied to moduleId. The Lua decoration is added only when labelLua
            // converts to a non-empty string.
            var lb = new ModuleLimiteLabel(headIcon , moduleId);
            en.Attach(lb);
            
            var lua = (string)labelLua;
            if(!string.IsNullOrEmpty(lua)) lb.Add(new LabelDeco_Lua(lua));
        }
    }
}
