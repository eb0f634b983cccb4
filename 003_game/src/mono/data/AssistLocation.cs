/*
 * Four direction bits: Forward | Left is 5, and 15 means all four.
 */
using System;

namespace game.mono.data
{
    [Flags]
    public enum AssistLocation
    {
        Forward = 1,
        Backward = 2,
        Left = 4,
        Right = 8,
    }
}
