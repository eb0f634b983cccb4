/*
 * Function data of type 3000 that holds two Plot_Dll references, rebirth and call, and an integer
 * type.
 */
using UnityEngine;

namespace game.mono.data.npc
{
    public abstract class NpcFuncMagicBox_Dll : NpcFuncData
    {
        public override int funcType => 3000;

        public game.mono.mono.Plot_Dll rebirth;
        public game.mono.mono.Plot_Dll call;
        
        public int type;
    }
}
