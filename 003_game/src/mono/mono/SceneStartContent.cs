/*
 * Bit flags: each value is a distinct power of two, so any combine.
 */
using System;

namespace game.mono.mono
{
    [Flags]
    public enum SceneStartContent
    {
        AwakeMono = 1,
        Pooling = 2,
        Layer = 4,
        Npc = 8,
        Action = 16,
    }
}
