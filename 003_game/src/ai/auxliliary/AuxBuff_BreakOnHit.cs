/*
 * Removes its own buff early when the entity is attacked. After a short grace period following
 * entry, each update looks for an attack message whose receiving side is this entity, and on a
 * match it removes the buff by id from the entity's buff collection.
 */
using game.ai.entity;
using game.ai.personality.message;
using game.mono.data;
using pure.physic;
using pure.ticker;
using UnityEngine;

namespace game.ai.auxliliary
{
    public class AuxBuff_BreakOnHit : TimeoutAuxiliary, IAuxBuff
    {
        public long buffId { get; }
        double _start;
        public AuxBuff_BreakOnHit(long id, double dueTime) : base(dueTime)
        {
            buffId = id;
        }

        protected override void OnEnter()
        {
            // Records the entry time so that OnUpdate can ignore hits during the first half
            // second.
            _start = this.entity.time.time;
        }
        /// <summary>
        /// A single filter is shared by every instance, so its id is set right before each query.
        /// </summary>
        private static readonly msg_filter filter = new msg_filter();
        protected override void OnUpdate(double now)
        {
            // For example, a buff entered at 10.0 s first checks messages at 10.5 s, so a hit that
            // lands at the moment the buff is applied does not remove it.
            if(now - _start < 0.5) { return; }
            filter.id = this.entity.id;
            if (MessageManager.SelectOne(filter) != null)
            {
                BuffCollection.Remove(this.entity,buffId);
            }
        }
        private class msg_filter : IMessageFilter<Message_Attack>
        {
            public long id;
            bool IMessageFilter<Message_Attack>.Check(Message_Attack val)
            {
                // Matches only messages where this entity is sideB, which is the side being hit; a
                // null sideB never matches.
                return val.sideB!= null && val.sideB.id == id;
            }
        }

        
    }
}
