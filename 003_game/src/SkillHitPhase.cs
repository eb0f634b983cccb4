/*
 * Hit stage markers for a skill: none by default, the final hit, or kill once.
 */
using pure.lua;

namespace game
{
    namespace ai
    {
        namespace firefx
        {
            public enum SkillHitPhase
            {
                None = 0,

                FinalHit,

                KillOnce,
            }
        }
    }
}
