/*
 * Places the spawned object at a named bone slot of the entity, plus the public offset, on every
 * positioned tick.
 */
using XLua;
using UnityEngine;
using UnityEngine.Events;

namespace game.ai.entity
{
    [LuaCallCSharp]
    [BlackList]
    public class AuxRenderer : AuxRendererBase
    {
        public Vector3 offset;

        readonly string _bone;

        /// <summary>
        /// With double.MaxValue as due time this form never expires through the due check and only
        /// leaves by detaching.
        /// </summary>
        public AuxRenderer(string prefab, string bone) : this(prefab, "body", bone, double.MaxValue) {}

        public AuxRenderer(string prefab, string bone, double end) : base(prefab, end)
            { _bone = bone; }

        public AuxRenderer(string prefab, string body, string bone, double end) : base(prefab, end)
            { _bone = bone; }

        protected override void UpdatePosition(Transform t, double now)
        {
            if(!t)
                return;

            // The slot is looked up by bone name on each call.
            var slot = entity.boneCollection.GetSlot(_bone);
            t.position = slot.position + offset;
        }

    }

}
