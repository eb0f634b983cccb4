/*
 * Orientation handling exposed to Lua: none by default, two-dimensional or three-dimensional.
 */
using game;
using pure.lua;

namespace game
{
    namespace ai
    {
        namespace entity
        {
            [LuaNameSpace]
            public enum OrientMode
            {
                None = 0,
                Orient2D,
                Orient3D,
            }
        }
    }
}
