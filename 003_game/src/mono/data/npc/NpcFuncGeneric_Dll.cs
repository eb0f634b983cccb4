/*
 * Generic function data of type 600 that carries free-form UnionValue entries. The base
 * useBackground returns true for it.
 */
using UnityEngine;

using pure.database.kv;

namespace game.mono.data.npc
{
    public abstract class NpcFuncGeneric_Dll : NpcFuncData
    {
        public override int funcType => 600;
            
        public UnionValue[] values = new UnionValue[0];
    }
}
