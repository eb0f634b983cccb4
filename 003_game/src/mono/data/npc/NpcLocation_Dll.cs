/*
 * Registers the NPC id's world position with EntityManager each time the component is enabled,
 * using wherever the transform sits at that moment.
 */
using game.manager;
using game.ai.entity;
using pure.refactor;

using UnityEngine;

namespace game.mono.data.npc
{
    // brith 
    public abstract class NpcLocation_Dll : MonoBehaviour
    {
        public int npcId = -1;
        public NpcType npcType;
        public int level;
        
        protected void OnEnable()
        {
            EntityManager.RegisterNpcLocation(npcId , this.transform.position);
        }
    }
}
