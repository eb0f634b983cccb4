/*
 * Plain value record for one animation entry: a series kind, a display name held as a hashed
 * integer, a speed value and a duration. XLua attributes expose it to Lua.
 */
using pure.lua;
using game;

namespace game
{
    namespace ai
    {
        namespace machine
        {
            namespace vo
            {
                [LuaNameSpace]
                [XLua.LuaCallCSharp]
                [XLua.GCOptimize]
                public struct AnimVO
                {
                    public int type; // 0 ->本系列 1-> 其他系列
                    public int name; //显示名称 16位hash 比较
                    public float value; //速度值

                    public float duration; //持续时间
                }
            }
        }
    }
}
