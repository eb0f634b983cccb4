/*
 * Stores inspector values that NpcInstance_Dll.Make pushes into a new NPC entity by calling Setup
 * once the entity is initialized.
 */
using UnityEngine;
using game.ai.entity;
using game.lua;
using pure.refactor;

namespace game.mono.data.npc
{
    public abstract class NpcAwaker_Dll : MonoBehaviour
    {
        [ExcelAttribute("Module", "开放模块")] 
        public int moduleId = -1;
        
        public ActionMode mode;
        public bool visible;
        public bool interactive;

        public void Setup(IModelEntity en)
        {
            // 默认都需要开放模块，因此 是模块异常情况 全部阻断
            if (BridgeCallLua.CheckModule(moduleId) == false) return;
            
            // These three assignments happen only after the module check passes. Otherwise the
            // entity keeps the values it already had.
            en.mode = mode;
            en.visible = visible;
            en.interactive = interactive;
        }
    }
}
