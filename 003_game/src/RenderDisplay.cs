/*
 * Flags choosing which parts of an entity render. DisplayNone is zero, and all five parts together
 * give 31.
 */
using System;

namespace game
{
    namespace ai
    {
        namespace entity
        {
            [Flags]
            public enum RenderDisplay
            {
                DisplayNone = 0,
                DisplayBone = 1,
                DisplayAux = 1 << 1,
                DisplayMain = 1 << 2,
                DisplayAnimation = 1 << 3,
                DisplayInstance = 1 << 4

            }
        }
    }
}
