/*
 * Bit flags: each value is a distinct power of two, so both combine.
 */
using System;

namespace game.mono.isometric
{
    [Flags]
    public enum RenderReplaceMethod
    {
        RawBackground = 1,
        Water = 2,
    }
}
