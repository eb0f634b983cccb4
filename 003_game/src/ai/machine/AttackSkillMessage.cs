/*
 * Lua-visible message for an attack, holding the entity, skill, uuid, target id and a world
 * position.
 */
using UnityEngine;

namespace game.ai.machine
{
    using XLua;

[LuaCallCSharp]
[GCOptimize]
    public struct AttackSkillMessage
    {
        public long entityId;
        public long skillId;
        public long uuid;
        
        public long targetId;
        public Vector3 world;
    }
}
