/*
 * Bit flags: BackBirth | Cache is 5, and BackTree alone is 2.
 */
using System;

namespace game.mono.data
{
    [Flags]
    public enum BackMode
    {
        BackBirth = 1,
        BackTree = 2,
        Cache = 4,
    }
}
