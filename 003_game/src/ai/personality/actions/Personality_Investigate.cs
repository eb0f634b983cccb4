/*
 * Turns the current alarm into an investigate task, which carries the alarm's caller, its location
 * and a configured count, and marks the alarm accepted. It throws when the current message is not
 * an alarm.
 */
using game.ai.personality.core;
using game.ai.personality.task;
using pure.behavior;
using pure.database.tree;
using System;
using game.ai.personality.message;

namespace game.ai.personality.actions
{
    public class Personality_Investigate : PersonalityBase
    {
        /// <summary>
        /// Copied into the task; it defaults to 1.
        /// </summary>
        public int count = 1;
        protected override void OnStart(PersonalityInput input, PersonalityOutput output)
        {
            GetContext<DefaultContext>(input).status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(PersonalityInput input, PersonalityOutput output)
        {
            Message_Alarm alarm = input.message as Message_Alarm;
            if (alarm == null) throw new Exception("no alarm message");

            NpcTask_Investigate task = new NpcTask_Investigate
            {
                wanted = alarm.caller,
                location = alarm.location,
                count = count
            };

            output.nextTask = task;
            // Only this alarm's status changes; other pending alarms are left as they were.
            alarm.status = MessageEvent.Status.Accept;
            return BehaviorStatus.Success;
        }
    }
}
