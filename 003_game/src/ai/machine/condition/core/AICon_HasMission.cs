/*
 * Condition asking the Lua mission bridge whether the entity's id has missionId, matched against
 * compare; it works for any entity type.
 */
using game.ai.entity;
using game.lua;
using pure.database;
using pure.stateMachine;
using pure.stateMachine.machine;

namespace game.ai.machine.condition.core
{
    public class AICon_HasMission : CpxCondition
    {
        public int missionId;
        public bool compare;
        public bool debug;
        protected override bool CheckValidate(in TransitionContext ctx)
        {
           return BridgeLuaMissionManager.EntityHasMission(ctx.entity.id, missionId) == compare;
        }
    }
}
