/*
 * A single choice of skill target; SkillTargetMask holds the same three names as bits that can be
 * combined.
 */
using pure.lua;

namespace game
{
    namespace ai
    {
        namespace firefx
        {
            [LuaNameSpace]
            public enum SkillTarget
            {
                Self = 0,
                CurrentTarget ,
                MainTarget
            }
        }
    }
}
