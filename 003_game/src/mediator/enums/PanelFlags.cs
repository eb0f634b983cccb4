/*
 * Three flag enums in which each value is its own bit, so HideViewBelow | Singleton is 5 and Open
 * | Close is 3.
 */
using System;

namespace game.mediator.enums
{
    [Flags]
    public enum PanelAutomatic
    {
        Open = 1,
        Close = 2
    }

    [Flags]
    public enum PanelCulling
    {
        HideViewBelow = 1,
        HideScene = 2,
        Singleton = 4
    }

    [Flags]
    public enum ClosePolicy
    {
        CloseAsPressOutSide = 1,
        CloseAsReleaseOutSide = 2,
        CloseAsClickOutSide = 4
    }
}
