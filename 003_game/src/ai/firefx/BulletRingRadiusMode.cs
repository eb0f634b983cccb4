using game;
using System;

namespace game.ai.firefx
{
    /// <summary>
    /// Ring radius pattern for bullets: random, inside to outside, or outside to inside.
    /// </summary>
    public enum BulletRingRadiusMode
    {
        Random = 0,
        InOut,
        OutIn
    }
}
