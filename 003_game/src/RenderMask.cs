/*
 * Render mask flags; Masked, value one, is the only member besides None.
 */
using System;

namespace game
{
    namespace ai
    {
        namespace entity
        {
            [Flags]
            public enum RenderMask
            {
                None = 0,
                Masked = 1 << 0,
            }
        }
    }
}
