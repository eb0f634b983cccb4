/*
 * Lua-visible value for a skill coefficient change, made of a mode and a value, with NAME as its
 * string key.
 */
using pure.lua;
using XLua;

namespace game
{
    namespace ai
    {
        namespace machine
        {
            namespace vo
            {
                [LuaCallCSharp]
                [GCOptimize]
                public struct SkillCeoffModifier
                {
                    public const string NAME = "skillCeoffModifier";
                    public int mode;
                    public float value;
                }
            }
        }
    }
}
