/*
 * Two function data kinds that reuse NpcFuncData's label logic, told apart by funcType 300 and
 * 100. Neither uses the background, because both are at least 100 and neither is 600.
 */
using UnityEngine;

namespace game.mono.data.npc
{
    public abstract class NpcFuncBuildingDef_Dll : NpcFuncData
    {
        public int buildingId;
        public int level;

        public override int funcType => 300;
    }
    
    public abstract class NpcFuncBuilding_Dll : NpcFuncData
    {
        public int type;
        public override int funcType => 100;
    }
}
