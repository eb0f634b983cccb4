/*
 * Identifies an NPC through its table id, relation flags (Ally by default) and labels.
 * RequireComponent makes Unity add a CapsuleCollider and a PhysicData_Dll with it.
 */
using UnityEngine;

using game.ai.entity;

using pure.refactor;

namespace game.mono.data.npc
{
    [RequireComponent(typeof(CapsuleCollider) , typeof(PhysicData_Dll))]
    public abstract class NpcData_Dll : MonoBehaviour
    {
        public int npcId = -1;
        [EnumFlag]
        public Relation relation = Relation.Ally;

        public NpcLabel[] labels = new NpcLabel[0];
    }
}
