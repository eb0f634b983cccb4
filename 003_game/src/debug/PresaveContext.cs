/*
 * Groups a GameObject, an NPC instance and a component so they can travel together.
 */
using game.mono.data.npc;
using UnityEngine;

namespace game.debug
{
    public class PresaveContext
    {
        public GameObject go;
        public NpcInstance_Dll npc;
        public Component component;
    }
}
