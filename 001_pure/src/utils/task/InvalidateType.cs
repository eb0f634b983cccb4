/*
 * Flag enum of invalidation kinds, each a separate bit so they combine; for example, Size | Data
 * is 6. All is -1, with every bit set, so it passes any flag test.
 */
using System;

namespace pure.utils.task
{
    [Flags]
    public enum InvalidateType
    {
        Nothing = 0,

        Style = 1,
        Size = 2,
        Data = 4,
        State = 8,
        Select = 16,

        TextStyle = 32,
        Scroll = 64,
        ScrollPreset = 128,
        Setting = 256,
        Prefab = 512,
        
        /// <summary>
        /// From here on values are written as shifts: 1 &lt;&lt; 10 is 1024, continuing after
        /// Prefab's 512.
        /// </summary>
        Position = 1 << 10,
        Rotate = 1 << 11,
        Scale = 1 << 12,
        Visible = 1 << 13,
        Alpha = 1 << 14,
        Color = 1 << 15,

        Mesh = 1 << 16,
        Material = 1 << 17,
        Render = 1 << 18,
        
        All = -1
    }
}
