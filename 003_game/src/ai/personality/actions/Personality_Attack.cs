/*
 * Turns the attack message chosen by an earlier node into an attack task against the message's
 * sideA, and stores it as the tree's output. It throws when the current message is not an attack.
 */
using game.ai.entity;
using game.ai.personality.core;
using game.ai.personality.message;
using game.ai.personality.task;
using pure.behavior;
using pure.database.tree;
using System;

namespace game.ai.personality.actions
{

    public class Personality_Attack : PersonalityBase
    {

        protected override void OnStart(PersonalityInput input, PersonalityOutput output)
        {
            GetContext<DefaultContext>(input).status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(PersonalityInput input, PersonalityOutput output)
        {
            Message_Attack msg = input.message as Message_Attack;
            if (msg == null) throw new Exception("Message attack require");

            // After an on-hit condition, sideA is the entity that hit the host, so the NPC strikes
            // back at it.
            NpcTask_Attack task = new NpcTask_Attack
            {
                target = msg.sideA
            };

            //push action in next frame.
            output.nextTask = task;
            return BehaviorStatus.Success;
        }
    }
}
