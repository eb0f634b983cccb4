/*
 * Event merchandise function data with a cost and a reward item, type 4000. Its label skips the
 * module gating and the labelLua field, and always uses a fixed Lua decoration name.
 */
using UnityEngine;
using pure.stateMachine;
using game.ai.entity;

namespace game.mono.data.npc
{
    public abstract class NpcFuncEventMerchandize_Dll : NpcFuncData
    {
        // cost
        public NpcMerchandizeItem cost;
        // reward
        public NpcMerchandizeItem reward;

        public override int funcType => 4000;


        public override void AddLabel(IModelEntity en)
        {
            if (!headIcon) return;
            
            var lb = new SimpleLabel(headIcon);
            en.Attach(lb);
            lb.Add(new LabelDeco_Lua("npclabel_eventmerchandize"));
        }
    }
}
