/*
 * Flags for which ends of a bullet's path to compute; setting both gives 3.
 */
using System;

namespace game.ai.firefx
{
    [Flags]
    public enum BulletCalcMode
    {
        CalcStart = 1 << 0,
        CalcEnd = 1 << 1
    }
}
