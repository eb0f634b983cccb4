/*
 * Marks entities with a terrain layer while they are inside an event area. The listener registered
 * on the sibling EventAreaInvoke_Dll sets the layer bits on entry and clears them on exit.
 */
using game.ai.entity;
using UnityEngine;

namespace game.mono.area
{
    [RequireComponent(typeof(EventAreaInvoke_Dll))]
    public abstract class TerrainLayerArea_Dll : MonoBehaviour
    {
        public TerrainLayer layer = TerrainLayer.Safe;
        public EventAreaInvoke_Dll invoker;

        /// <summary>
        /// Listener is added on every enable and removed on every disable.
        /// </summary>
        protected void OnEnable()
        {
            if (!invoker)
            {
                invoker = GetComponent<EventAreaInvoke_Dll>();
            }
            if (invoker)
            {
                invoker.AddListener(on_entity_inout);
            }
        }

        protected void OnDisable()
        {
            if (invoker)
            {
                invoker.RemoveListener(on_entity_inout);
            }
        }

        private void on_entity_inout(physic.IMovable entity,  bool enter)
        {
            // Movers that are not IModelEntity are ignored.
            var target = entity as IModelEntity;
            if (target == null)
                return;
            if (enter)
            {
                // Bits are combined, so overlapping areas add their layers; leaving one area
                // clears its bits even if another area with the same layer still holds the entity.
                target.terrain |= layer;
            }
            else
            {
                target.terrain = target.terrain & ~layer;
            }
        }
    }
}
