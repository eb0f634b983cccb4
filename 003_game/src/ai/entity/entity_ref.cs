/*
 * Component that gives GameObject-based lookups the entity behind its renderer, or null when
 * render is unset.
 */
using UnityEngine;

namespace game.ai.entity
{
    public class entity_ref : MonoBehaviour, IEntityRetriver
    {
        public RendererCore render;

        IModelEntity IEntityRetriver.entity => render?.entity;
    }
}
