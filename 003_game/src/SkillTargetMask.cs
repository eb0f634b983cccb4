/*
 * Combinable flags for skill targets. SkillTarget value n matches bit 1 << n here, so MainTarget,
 * 2 there, is 4 here.
 */
using System;
using pure.lua;

namespace game
{
    namespace ai
    {
        namespace firefx
        {
            [Flags]
            [LuaNameSpace]
            public enum SkillTargetMask
            {
                Self = 1 << 0,
                CurrentTarget = 1 << 1,
                MainTarget = 1 << 2
            }
        }
    }
}
