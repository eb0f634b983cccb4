/*
 * Bit flags for playing: NewSource is 1, Loop is 2 and StopAtEnd is 4, and they can be combined.
 */
using System;

namespace game.mono.animator
{
    [Flags]
    public enum PlayMaskMode
    {
        NewSource = 1,
        Loop = 2,
        StopAtEnd = 4,
    }
}
