/*
 * Gives the reason a buff is run, exposed to Lua. None is zero and CollideHit follows as one.
 */
using pure.lua;

namespace game
{
    namespace ai
    {
        namespace firefx
        {
            [LuaNameSpace]
            public enum BuffExecuteReason
            {
                None = 0,

                CollideHit,
            }
        }
    }
}
