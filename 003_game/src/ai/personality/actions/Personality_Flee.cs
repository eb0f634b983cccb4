/*
 * Turns the current attack message into a flee task away from the attacker, and stores it as the
 * tree's output. It throws when no attack message is current.
 */
using game.ai.personality.core;
using game.ai.personality.message;
using game.ai.personality.task;
using pure.behavior;
using pure.database.tree;
using System;

namespace game.ai.personality.actions
{
    public class Personality_Flee : PersonalityBase
    {

        protected override void OnStart(PersonalityInput input, PersonalityOutput output)
        {
            GetContext<DefaultContext>(input).status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(PersonalityInput input, PersonalityOutput output)
        {
            Message_Attack msg = input.message as Message_Attack;
            if (msg == null) throw new Exception("require Message Attack");

            // The location is a snapshot of the attacker's position now; it does not follow the
            // attacker if it moves later.
            NpcTask_Flee task = new NpcTask_Flee
            {
                awayfrom = msg.sideA,
                location = msg.sideA.position
            };

            //push action in next frame.
            output.nextTask = task;
            return BehaviorStatus.Success;
        }
    }
}
