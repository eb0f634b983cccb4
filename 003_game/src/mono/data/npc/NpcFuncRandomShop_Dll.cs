/*
 * Random shop function data of type 8, with a group number. Because 8 is below 100, it uses the
 * background.
 */
using UnityEngine;

namespace game.mono.data.npc
{
    public abstract class NpcFuncRandomShop_Dll : NpcFuncData
    {
        public int group;

        public override int funcType => 8;
    }
}
