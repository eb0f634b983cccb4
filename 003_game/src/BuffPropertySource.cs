/*
 * Flags for where a buff property value comes from. Self and Buff are separate bits and can be
 * combined, which gives 3.
 */
using System;

namespace game
{
    namespace ai
    {
        namespace firefx
        {
            [Flags]
            public enum BuffPropertySource
            {
                Self = 1 << 0, //自身属性

                Buff = 1 << 1 //所给buff属性 
            }
        }
    }
}
