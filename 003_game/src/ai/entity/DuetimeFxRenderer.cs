/*
 * Effect that follows the entity's position on each update and ends at the current system time
 * plus duration, which is passed to its base.
 */
using game.ai.auxliliary;
using game.mono;
using pure.ticker;
using UnityEngine;

namespace game.ai.entity
{
    //  持续单位时间特效
    public class DuetimeFxRenderer : AuxRendererBase
    {
        public int uuid;

        public DuetimeFxRenderer(string prefab, float duration) : base(prefab, SystemTime.GetTime() + duration)
        {
        }


        protected override void UpdatePosition(Transform t, double now)
        {
            t.position = entity.position;
        }
    }
}
