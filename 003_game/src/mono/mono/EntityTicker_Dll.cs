/*
 * On Awake, publishes its outline array as EntityManager's shared outlines.
 */
using game.manager;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class EntityTicker_Dll : MonoBehaviour
    {
        public Outline[] outline = new Outline[0];

        protected void Awake()
        {
            EntityManager.outlines = outline;
        }
    }
}
