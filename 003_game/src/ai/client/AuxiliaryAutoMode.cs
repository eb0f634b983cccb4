/*
 * Two auto-mode enums; AutoMode is a bit set, so Follow can combine with Auto.
 */
using System;

namespace game.ai.client
{
    public enum AIAutoMode
    {
        Manual,
        Auto,
    }

    [Flags]
    public enum AutoMode
    {
        Manual = 0,
        Auto = 1,
        Follow = 2,
    }
}
