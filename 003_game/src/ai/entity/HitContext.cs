/*
 * Per-target state passed by reference through the hit proofs during one hit.
 */
using game.ai.firefx;

namespace game.ai.entity
{
    public struct HitContext
    {
        public Relation relation;
        public FireFxInput input;
        public FireFxOutput output;
        public IModelEntity attacker;
        public HitProof_Rebound rebound;
        public IModelEntity current;
        public HitSearchArea searchArea;

        public bool removed;

        /// <summary>
        /// Marks removal only when target is the entity currently being hit.
        /// </summary>
        public void Remove(IModelEntity target)
        {
            if (target != current) return;
            removed = true;
        }
    }
}
