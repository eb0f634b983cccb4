/*
 * Orders entities by squared distance to pos, nearer first; equal distances return 1, never 0.
 */
using pure.database;
using UnityEngine;

namespace game.ai.entity
{
    public class DistanceComprare : ArrayObjectComparer<IModelEntity>
    {
        public Vector3 pos;

        protected override int CompareUnit(IModelEntity x, IModelEntity y)
        {
            if ((x.position - pos).sqrMagnitude < (y.position - pos).sqrMagnitude) return -1;
            return 1;
        }
    }
}
