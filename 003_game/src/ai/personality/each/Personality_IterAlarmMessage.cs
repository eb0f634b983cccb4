/*
 * Lets an NPC choose one of the alarm messages sent to it. The node gathers the messages, tries
 * the nearest callers first and runs its children on each message until one succeeds.
 */
using game.ai.personality.core;
using pure.behavior;
using pure.database;
using pure.ticker;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.personality.each
{
    public class Personality_IterAlarmMessage : PersonalityBase
    {
        protected override void OnStart(PersonalityInput input, PersonalityOutput output)
        {
            // Marks this node's context as in progress when it starts.
            base.GetContext<DefaultContext>(input).status = pure.database.tree.CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(PersonalityInput input, PersonalityOutput output)
        {
            using var temp = new RecycleListVO<message.Message_Alarm>();
            var list       = temp.list;
            message.MessageManager.ToList(list, input.extraMessage);
            // Sorted by each caller's squared distance to the host, nearest first. The shared
            // comparer is given the host position just before sorting.
            if(list.Count > 1)
            {
                s_compare.pos = input.host.position;
                list.Sort(s_compare);
            }
            bool found = false;
            for(int i = 0; i < list.Count; i++)
            {
                var msg = list[i];
                // Messages with a missing or inactive caller, or meant for another NPC, are
                // skipped and keep their status.
                if(msg.caller == null || !msg.caller.active || msg.receiver != input.host)
                {
                    continue;
                }
                // Once one message has been accepted, every later valid message is denied without
                // running the children.
                if(found)
                {
                    msg.status = message.MessageEvent.Status.Deny;
                    continue;
                }
                // Children read the message under test through input.message.
                input.message = msg;
                for(int j = 0; j < numChildren; j++)
                {
                    if(GetChildAt(j).Update(input, output) == BehaviorStatus.Success)
                    {
                        found = true;
                        break;
                    }
                }
                // A message whose children all fail is denied, and the next message is tried.
                msg.status = found ? message.MessageEvent.Status.Accept : message.MessageEvent.Status.Deny;
            }
            return found ? BehaviorStatus.Success : BehaviorStatus.Failure;
        }

        private class MessageComparer : ArrayObjectComparer<message.Message_Alarm>
        {
            internal Vector3 pos;

            protected override int CompareUnit(message.Message_Alarm x, message.Message_Alarm y)
            {
                if(x.caller == null) return y.caller == null ? 0 : 1;
                if(y.caller == null) return -1;
                if((x.caller.position - pos).sqrMagnitude < (y.caller.position - pos).sqrMagnitude)
                {
                    return -1;
                }
                return 1;
            }
        }

        private static readonly MessageComparer s_compare = new MessageComparer();
    }

}
