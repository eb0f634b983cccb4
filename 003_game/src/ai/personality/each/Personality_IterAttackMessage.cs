/*
 * Lets an NPC react to attacks it witnesses between other entities. It gathers the pending attack
 * messages and orders them by how near the attacked side is to the host. Each message whose victim
 * the host can see is offered to the child nodes in turn. The first child that succeeds ends the
 * update with success; if no child succeeds for any message, the node fails.
 */
using game.ai.entity;
using game.ai.personality.core;
using game.ai.personality.message;
using game.ai.personality.task;
using game.mono.data;
using game.mono.range;
using game.physic;
using game.manager;

using pure.behavior;
using pure.database;
using pure.database.tree;
using pure.utils.memory;
using System;
using System.Collections.Generic;
using UnityEngine;
using pure.utils.mathTools;

namespace game.ai.personality.each
{
    public class Personality_IterAttackMessage : PersonalityBase
    {
        /// <summary>
        /// A single comparer is shared by every node of this type. Its pos is overwritten just
        /// before each sort, so it carries nothing from one update to the next.
        /// </summary>
        private static readonly MessageComparer s_comparer = new MessageComparer();

        class MessageComparer : ArrayObjectComparer<Message_Attack>
        {
            internal Vector3 pos;
            protected override int CompareUnit(Message_Attack a, Message_Attack b)
            {
                // Uses squared distances from pos to the attacked side, which avoids a square
                // root. With victims 3 and 4 units away, the values are 9 and 16, so the nearer
                // victim sorts first.
                return (a.sideB.position - pos).sqrMagnitude < (b.sideB.position - pos).sqrMagnitude ? -1 : 1;
            }
        }
        protected override void OnStart(PersonalityInput input, PersonalityOutput output)
        {
            GetContext<DefaultContext>(input).status = CompStatus.RUNING;
        }
        protected override BehaviorStatus OnUpdate(PersonalityInput input, PersonalityOutput output)
        {
            var mm = input.extraMessage;
            // The pooled list goes back to the pool when the using block ends, so arr and its
            // contents must not be kept after OnUpdate returns.
            using (var array = default(RecycleListVO<Message_Attack>))
            {
                List<Message_Attack> arr = array.list;
                MessageManager.ToList(arr, mm);
                if (arr.Count > 1)
                {
                    s_comparer.pos = input.host.position;
                    arr.Sort(s_comparer);
                }
                Aux_Npc npc = input.npc;

                for (int i_message = 0; i_message < arr.Count; i_message++)
                {
                    Message_Attack msg = arr[i_message];
                    // Fights the host takes part in are left to other nodes; this loop only looks
                    // at attacks between third parties.
                    if (msg.sideA == input.host || msg.sideB == input.host)
                        continue;

                    // Sight is tested against the victim, so an attack whose target is hidden is
                    // skipped even when the attacker is visible.
                    if (npc.sight.InSight(input.host, msg.sideB, SightWork.CanSee))
                    {
                        // Children read the current message from input.message. After the loop it
                        // still holds the last message that was tried.
                        input.message = msg;
                        for (int child_id = 0; child_id < numChildren; child_id++)
                        {
                            BehaviorStatus status = GetChildAt(child_id).Update(input, output);
                            if (status == BehaviorStatus.Success)
                                return status;
                        }
                    }
                }
                return BehaviorStatus.Failure;
            }
        }
    }

}
