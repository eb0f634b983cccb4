/*
 * One-way relation flags between entities. The bits combine, so Ally plus Self gives 5, and zero
 * means no relation.
 */
using System;
using pure.lua;

namespace game
{
    namespace ai
    {
        namespace entity
        {
            ///one directional flag
            [Flags]
            [LuaNameSpace]
            public enum Relation
            {
                Ally = 1 << 0,

                Enemy = 1 << 1,

                Self = 1 << 2,
            }
        }
    }
}
