/*
 * Succeeds exactly when the host's current action mode equals the configured action, and fails
 * otherwise.
 */
using game.ai.entity;
using game.ai.personality.core;
using game.mono.data;
using pure.behavior;
using pure.utils.mathTools;

namespace game.ai.personality.condition
{
    public class Personality_OnMode : PersonalityBase
    {
        /// <summary>
        /// The one mode to match; there is no mask here, so only an exact equal succeeds.
        /// </summary>
        public ActionMode action;
        protected override void OnStart(PersonalityInput input, PersonalityOutput output)
        {
        }

        protected override BehaviorStatus OnUpdate(PersonalityInput input, PersonalityOutput output)
        {
            if (input.host.mode != action)
                return BehaviorStatus.Failure;         
            return BehaviorStatus.Success;
        }
    }
}
