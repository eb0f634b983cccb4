/*
 * Declares combinable ClickType flags 1, 2 and 4 and the plain ClickEvent enum.
 */
using System;

namespace dl.ui
{
    [Flags]
    public enum ClickType
    {
        Click = 1,
        DoubleClick = 2,
        Press = 4,
    }

    public enum ClickEvent
    {
        Click,
        DoubleClick,
        LongPress,
    }
}
