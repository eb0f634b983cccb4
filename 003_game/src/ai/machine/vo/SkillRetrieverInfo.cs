/*
 * Lua-visible record tying an entity to a target, with the time it entered attack and a distance.
 */
using UnityEngine;
using XLua;

namespace game.ai.machine.vo
{
    [LuaCallCSharp]
    [GCOptimize]
    public struct SkillRetrieverInfo
    {
        public long entityId;
        public long targetId;

        public double enterAttackTime;

        public float distance;
    }
}
