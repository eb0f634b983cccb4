/*
 * Upgrades the investigate task already placed in the output into a call-for-help task that wraps
 * it. It must run after a node that sets an investigate task in the same pass, such as
 * Personality_Investigate; otherwise it throws.
 */
using game.ai.entity;
using game.ai.personality.core;
using game.ai.personality.task;
using pure.behavior;
using pure.database.tree;
using System;

namespace game.ai.personality.actions
{
    public class Personality_CallHelp : PersonalityBase
    {

        protected override void OnStart(PersonalityInput input, PersonalityOutput output)
        {
            GetContext<DefaultContext>(input).status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(PersonalityInput input, PersonalityOutput output)
        {
            // Reads the output, not the message, so the order of siblings in the tree matters.
            NpcTask_Investigate taskwanted = output.nextTask as NpcTask_Investigate;
            if (taskwanted == null) throw new Exception("investigate task lost");

            NpcTask_CallHelp task = new NpcTask_CallHelp
            {
                source = taskwanted
            };
            // Replaces the investigate task; it stays reachable only through source.
            output.nextTask = task;
            return BehaviorStatus.Success;
        }
    }
}
