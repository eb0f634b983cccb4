/*
 * Input operation kinds shared with Lua, where None is zero and means no input. GCOptimize lets
 * XLua pass the values without boxing allocations.
 */
using pure.lua;
using XLua;

namespace game
{
    namespace ai
    {
        namespace entity
        {
            [LuaCallCSharp]
            [GCOptimize]
            public enum OperationCode
            {
                None = 0, //无输入
                Move, //移动
                Fire, //施法
                Locate, //锁定
                LocateEnd, //锁定完成
                Dash,
            }
        }
    }
}
