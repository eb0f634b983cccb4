/*
 * Handles help requests sent to the host. It collects the pending help messages and orders them by
 * how near each caller is. First it denies every live request addressed to the host. Then it
 * offers those requests, nearest caller first, to the child nodes, and the first request a child
 * succeeds on is switched to Accept. The node succeeds only when some request was accepted, so at
 * most one request ends up accepted and the rest stay denied.
 */
using game.ai.entity;
using game.ai.personality.core;
using game.ai.personality.message;
using pure.behavior;
using pure.database;
using pure.database.tree;
using pure.utils.memory;
using System;
using System.Collections.Generic;
using System.Linq;
using pure.utils.mathTools;

namespace game.ai.personality.each
{
    public class Personality_IterHelpMessage : PersonalityBase
    {
        /// <summary>
        /// One comparer instance is shared by all nodes of this type; its pos is set from the host
        /// right before each sort.
        /// </summary>
        private static readonly MessageComparer s_compare = new MessageComparer();

        class MessageComparer : ArrayObjectComparer<Message_Help>
        {
            internal UnityEngine.Vector3 pos;
            protected override int CompareUnit(Message_Help x, Message_Help y)
            {
                // Orders by squared distance from the host to the caller. A caller 2 units away
                // (4) sorts before one 5 units away (25).
                if(x.caller == null) return y.caller == null ? 0 : 1;
                if(y.caller == null) return -1;
                return (x.caller.position - pos).sqrMagnitude < (y.caller.position - pos).sqrMagnitude ? -1 : 1;
            }
        }
        protected override void OnStart(PersonalityInput input, PersonalityOutput output)
        {
            GetContext<DefaultContext>(input).status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(PersonalityInput input, PersonalityOutput output)
        {
            var mm = input.extraMessage;
            // The pooled list is released at the end of the using block, which is after
            // IterTargets has finished with it.
            using (var array = default(RecycleListVO<Message_Help>))
            {
                List<Message_Help> arr = array.list;
                MessageManager.ToList(arr, mm);
                if (arr.Count > 1)
                {
                    s_compare.pos = input.host.position;
                    arr.Sort(s_compare);
                }
                return IterTargets(arr, input, output) ? BehaviorStatus.Success : BehaviorStatus.Failure;
            }
        }

        bool IterTargets(System.Collections.Generic.IList<Message_Help> arr, PersonalityInput input, PersonalityOutput output)
        {
            //reject those message
            for (int i_message = 0; i_message < arr.Count; i_message++)
            {
                Message_Help msg = arr[i_message];
                // Messages whose caller is gone or inactive are left untouched; they are neither
                // denied nor accepted.
                if (msg.caller == null || msg.caller.active == false)
                    continue;

                if (msg.receiver != input.host)
                    continue;
                // Every valid request to the host starts as denied, so that when the second pass
                // accepts one, all the others keep Deny.
                msg.status = MessageEvent.Status.Deny;
            }
            for (int i_message = 0; i_message < arr.Count; i_message++)
            {
                //accept one of message
                Message_Help msg = arr[i_message];
                // Uses the same filter as the first pass, so only messages that were just denied
                // can be accepted here.
                if (msg.caller == null || msg.caller.active == false || msg.receiver != input.host)
                    continue;
                // Children such as Personality_GoHelp read the request from input.message.
                input.message = msg;
                for (int child_id = 0; child_id < numChildren; child_id++)
                {
                    if (GetChildAt(child_id).Update(input, output) == BehaviorStatus.Success)
                    {
                        // Overrides the Deny set in the first pass for this single message only.
                        msg.status = MessageEvent.Status.Accept;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
