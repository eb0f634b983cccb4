/*
 * Buff-tagged renderer that pins the spawned object to a bone slot keyed by the hash of the bone
 * name, with no offset.
 */
using UnityEngine;
using XLua;

namespace game.ai.entity
{
    [LuaCallCSharp]
    [BlackList]
    public class BuffRenderer : AuxRendererBase, IAuxBuff
    {
        readonly int _bone;

        public long buffId { get; }

        public BuffRenderer(long bid, string prefab, string b, double due) : base(prefab, due)
        {
            this.buffId = bid;
            // A null or empty name gives slot key 0; the hash is taken once here.
            _bone = string.IsNullOrEmpty(b) ? 0 : b.GetHashCode();
        }

        protected override void UpdatePosition(Transform go, double now)
        {
            if (!go)
                return;

            var slot = entity.boneCollection.GetSlot(_bone);
            go.position = slot.position;
        }
    }

}
