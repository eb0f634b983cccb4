/*
 * Bit flags where Normal is zero, so it is the empty set; Frozen | Vertigo is 24.
 */
using System;

namespace game.mono.data
{
    [Flags]
    public enum BuffControlMode
    {
        Normal = 0,
        Speed = 1,
        Blind = 2,
        Chaos = 4,
        Frozen = 8,
        Vertigo = 16,
    }
}
