/*
 * Succeeds when the host is being attacked by a live attacker. It copies the pending attack
 * messages and discards those that do not target the host, those whose attacker or target is dead,
 * down or airborne from a hit, and those from attackers that are not allowed. It then sorts the
 * rest by the attacker's distance from the host. The nearest attacker's message is placed in
 * input.message for later action nodes such as attack or flee. When nothing is left, the node
 * fails and input.message is unchanged.
 */
using game.ai.entity;
using game.ai.personality.core;
using game.ai.personality.message;
using game.ai.personality.task;
using game.mono.data;
using pure.behavior;
using pure.database;
using pure.database.tree;
using pure.utils.memory;
using System;
using System.Collections.Generic;
using UnityEngine;
using pure.utils.mathTools;

namespace game.ai.personality.condition
{
    public class Personality_OnHit : PersonalityBase
    {
        /// <summary>
        /// One comparer is shared by all instances; pos is set just before each sort.
        /// </summary>
        static readonly message_comparer s_comparer = new message_comparer();

        class message_comparer : ArrayObjectComparer<Message_Attack>
        {
            internal Vector3 pos;
            protected override int CompareUnit(Message_Attack x, Message_Attack y)
            {
                // Sorts on the attacker (sideA), unlike the witness node, which sorts on the
                // victim. Attackers at squared distances 1 and 9 put the first one ahead.
                return (x.sideA.position - pos).sqrMagnitude < (y.sideA.position - pos).sqrMagnitude ? -1 : 1;
            }
        }
        protected override void OnStart(PersonalityInput input, PersonalityOutput output)
        {
        }
        /// <summary>
        /// An entity counts as active only when it exists, still has data, has not been disposed
        /// and is flagged active; any one failing check rejects it.
        /// </summary>
        static bool is_active(IModelEntity en)
        {
            if (en == null)
                return false;

            if (en.data == null)
                return false;
            if (en.isDisposed)
                return false;
            if (!en.active)
                return false;
            return true;
        }
        static bool is_valid(IModelEntity en)
        {
            if (!is_active(en))
                return false;
            // Entities that are being knocked about or are dead are ignored both as attackers and
            // as targets, so the host does not react while it is itself in such a state.
            switch (en.mode)
            {
                case ActionMode.HitFly:
                case ActionMode.Uppercut:
                case ActionMode.HitDown:
                case ActionMode.HitDownFly:
                case ActionMode.Dead:
                    return false;
            }
            return true;
        }

        static bool is_valid_attacker(IModelEntity en)
        {
            if (!is_active(en))
                return false;
            // Any entity without the Npc flag is accepted as an attacker.
            if ((en.entityType & EntityType.Npc) == 0)  //攻击者是玩家
                return true;
            // An NPC attacker is accepted only if its npcType includes the Npc flag.
            return (en.npcType & NpcType.Npc) != 0; //攻击者是NPC
        }

        static Message_Attack get_message(PersonalityInput input)
        {
            using (var array = default(RecycleListVO<Message_Attack>))
            {
                IModelEntity me = input.host;
                List<Message_Attack> arr = array.list;
                MessageManager.ToList(arr, input.extraMessage);
                // Walks backwards so that RemoveAt does not shift the entries still to be visited.
                for (int i = arr.Count - 1; i >= 0; i--)
                {                   
                    IModelEntity attacker = arr[i].sideA;
                    IModelEntity target = arr[i].sideB;
                    if (attacker == me || target != me) //此信息与Me无关
                    {
                        arr.RemoveAt(i);
                        continue;
                    }
                    if (!is_valid(attacker) || !is_valid(target)) //信息中的攻方/目标已失效
                    {
                        arr.RemoveAt(i);
                        continue;
                    }
                    if (!is_valid_attacker(attacker))
                    {
                        arr.RemoveAt(i);
                        continue;
                    }
                }
                // No attack on the host qualifies, so the caller fails and leaves input.message
                // alone.
                if (arr.Count == 0)
                    return null;

                if (arr.Count > 1)
                {
                    s_comparer.pos = me.position;
                    //按攻击者距离进行优先级排序
                    arr.Sort(s_comparer); 
                }

                Message_Attack result = null;

                // After sorting, the first entry that passes is the attacker nearest to the host.
                for (int i = 0; i < arr.Count; i++)
                {
                    IModelEntity attacker = arr[i].sideA;
                    IModelEntity target = arr[i].sideB;
                    if (attacker == me || target != me) //此信息与Me无关
                        continue;
                    if (!is_valid(attacker) || !is_valid(target)) //信息中的攻方/目标已失效
                        continue;

                    result = arr[i];
                    break;
                }
                return result;
            }
        }

        protected override BehaviorStatus OnUpdate(PersonalityInput input, PersonalityOutput output)
        {
            var message = get_message(input);
            if (message != null)
            {
                // Later siblings, such as Personality_Attack or Personality_Flee, read the chosen
                // attack from here.
                input.message = message;
                return BehaviorStatus.Success;
            }            
            return BehaviorStatus.Failure;
        }
    }
}
