/*
 * Lua-visible combo step made of a type, an id, a duration and an overlap time. GCOptimize avoids
 * boxing when it is passed to Lua.
 */
using pure.lua;
using pure.refactor; 
using XLua;

namespace game.ai.machine.vo
{
    [SerializeStruct]
    [LuaCallCSharp]
    [GCOptimize]
    public struct ComboVO
    {
        public int type; //数据类型

        public int id; //id

        public float duration; //持续时间

        public float overlap; //交互时间
    }
}
