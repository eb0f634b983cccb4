/*
 * Bit flags that combine with |, for example Position | RotateY equals 5.
 */
using System;

namespace game.ai.scenetree
{
    [Flags]
    public enum TransformAdhesion
    {
        Position = 1,
        Rotate = 2,
        RotateY = 4,
    }
}
