using UnityEngine;

namespace game.mono.data.npc
{
    /// <summary>
    /// Code 1000. type selects the dungeon and is separate from the function code.
    /// </summary>
    public abstract class NpcFuncFieldEntrance_Dll : NpcFuncData
    {
        public int type;   // use to maintain what dungeon to enter

        public override int funcType => 1000;
    }
}
