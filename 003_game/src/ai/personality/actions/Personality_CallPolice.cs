/*
 * Builds a call-police task from the flee task the NPC currently holds. It copies whom it fled
 * from and where, and adds the configured count. It throws if the NPC's task is not a flee task.
 */
using game.ai.entity;
using game.ai.personality.core;
using game.ai.personality.task;
using pure.behavior;
using pure.database.tree;
using System;

namespace game.ai.personality.actions
{
    public class Personality_CallPolice : PersonalityBase
    {
        /// <summary>
        /// Copied into the task unchanged; it defaults to 0.
        /// </summary>
        public int count = 0;
        protected override void OnStart(PersonalityInput input, PersonalityOutput output)
        {
            GetContext<DefaultContext>(input).status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(PersonalityInput input, PersonalityOutput output)
        {
            // Reads the NPC's own nextTask, not output.nextTask, so a flee task set by a sibling
            // earlier in this same pass is not seen here.
            NpcTask_Flee taskflee = input.npc.nextTask as NpcTask_Flee;
            if (taskflee == null) throw new Exception("call police require flee task");

            NpcTask_CallPolice task = new NpcTask_CallPolice
            {
                wanted = taskflee.awayfrom,
                location = taskflee.location,
                count = count
            };
            output.nextTask = task;
            return BehaviorStatus.Success;
        }
    }
}
