/*
 * Runs an NPC's personality tree for one think step and turns the result into the NPC's next task.
 */
using game.ai.personality.task;
using game.ai.personality.actions;
using game.ai.personality.core;
using pure.behavior;
using game.ai.personality.message;

namespace game.ai.personality
{
    public class PersonalityRoot : BehaviorTree_Root<PersonalityInput, PersonalityOutput>
    {
        /// <summary>
        /// Returns the tree's nextTask only on Success, otherwise null. The input and output
        /// objects are static and shared by all roots, so calls must not overlap or nest. The
        /// finally block resets both even when an exception is thrown, so nothing carries over to
        /// the next NPC.
        /// </summary>
        public NpcTask Update(ref ThinkVO vo)
        {
            try
            {
                s_input.Set(vo.self)
                            .Set(this);
                s_input.now            = vo.now;
                s_input.extraMessage   = vo.messages;
                s_input.debuging       = vo.debug;
                return base.Update(s_input, s_output) == BehaviorStatus.Success ? s_output.nextTask : null;
            }
            finally
            {
                s_input.Reset();
                s_output.Reset();
            }
        }

        private static readonly PersonalityInput s_input = new PersonalityInput();

        private static readonly PersonalityOutput s_output = new PersonalityOutput();
    }
}
