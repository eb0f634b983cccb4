/*
 * Answers the current help request by creating a task to go to the caller and deal with its wanted
 * entity. It also marks the request accepted. It throws when the current message is not a help
 * request.
 */
using game.ai.personality.core;
using game.ai.personality.message;
using game.ai.personality.task;
using pure.behavior;
using pure.database.tree;
using System;

namespace game.ai.personality.actions
{
    public class Personality_GoHelp : PersonalityBase
    {
        protected override void OnStart(PersonalityInput input, PersonalityOutput output)
        {
            GetContext<DefaultContext>(input).status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(PersonalityInput input, PersonalityOutput output)
        {
            Message_Help help = input.message as Message_Help;
            if (help == null)
                throw new Exception("no help message");

            NpcTask_GoHelp task = new NpcTask_GoHelp
            {
                helpTarget = help.caller,
                wanted = help.wanted
            };

            output.nextTask = task;
            // Marks the request accepted as soon as the task is chosen;
            // Personality_IterHelpMessage also sets this when the node succeeds.
            help.status = MessageEvent.Status.Accept;

            return BehaviorStatus.Success;
        }
    }
}
