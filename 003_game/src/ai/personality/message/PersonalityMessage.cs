/*
 * Passes alarm, help and attack messages between characters through a double buffer. Notify checks
 * a message and queues it with MessageManager.AddEvent, and MessageManager.Tick swaps the queue
 * into the readable list. ToList, SelectOne and PushAllTo read that list together with any extra
 * messages the caller passes in. Both lists are emptied when the entity manager clears.
 * WindCollection sums the wind of its registered units before each entity update and exposes the
 * total as wind.
 */
using game.ai.entity;
using game.manager;
using game.mono.data;
using pure.database;
using pure.utils.memory;
using System.Collections.Generic;
using UnityEngine;

namespace game.ai.personality.message
{
    public abstract class MessageEvent
    {
        /// <summary>
        /// Nodes that read a message set it to Accept or Deny.
        /// </summary>
        public enum Status
        {
            Idle,
            Accept,
            Deny
        }

        /// <summary>
        /// Returns true only when the message was queued.
        /// </summary>
        public abstract bool Notify();
    }

    public static class MessageManager
    {
        static MessageManager()
        {
            // Removing before adding keeps exactly one subscription.
            EntityManager.ClearCallback -= Clear;
            EntityManager.ClearCallback += Clear;
        }

        /// <summary>
        /// Messages queued during the current tick. They are not readable until Tick moves them
        /// into events.
        /// </summary>
        private static SimpleList<MessageEvent> collected = new SimpleList<MessageEvent>();

        /// <summary>
        /// The messages readable during this tick.
        /// </summary>
        private static SimpleList<MessageEvent> events    = new SimpleList<MessageEvent>();


        public static void AddEvent(MessageEvent evt)
        {
            collected.Add(evt);
        }

        /// <summary>
        /// Collects messages of type T, first from this tick's events and then from extra, skipping
        /// other types and duplicates.
        /// </summary>
        public static void ToList<T>(ICollection<T> to, IList<MessageEvent> extra) where T : MessageEvent
        {
            add_to_collection(to, events);
            add_to_collection(to, extra);
        }

        private static void add_to_collection<T>(ICollection<T> to, IList<MessageEvent> source) where T : MessageEvent
        {
            if(source == null)
            {
                return;
            }
            for(int i = 0; i < source.Count; i++)
            {
                var si = source[i] as T;
                if(si == null)
                {
                    continue;
                }
                // Contains scans the target, so the cost grows with the size of the collection.
                if(to.Contains(si))
                {
                    continue;
                }
                to.Add(si);
            }
        }

        /// <summary>
        /// Returns the first match in this tick's events, then the first in extra. It returns null
        /// when neither has one, including when extra is null.
        /// </summary>
        public static T SelectOne<T>(IMessageFilter<T> predict, IList<MessageEvent> extra = null) where T : MessageEvent
        {
            if(select_one(predict, events, out var match))
            {
                return match;
            }

            if(!select_one(predict, extra, out match))
            {
                return null;
            }

            return match;
        }

        private static bool select_one<T>(IMessageFilter<T> compare, IList<MessageEvent> source, out T msg) where T : MessageEvent
        {
            msg = null;
            if(source == null)
            {
                return false;
            }
            for(int i = 0; i < source.Count; i++)
            {
                var ms = source[i] as T;
                if(ms == null)
                {
                    continue;
                }
                if(compare.Check(ms))
                {
                    msg = ms;
                    return true;
                }
            }
            return false;
        }

        public static void PushAllTo(ICollection<MessageEvent> to)
        {
            for(int i = 0; i < events.Count; i++)
            {
                var es = events[i];
                if (to.Contains(es))
                {
                    continue;
                }
                to.Add(es);
            }
        }

        /// <summary>
        /// Unlike the ICollection overload, this one appends every event without skipping
        /// duplicates.
        /// </summary>
        public static void PushAllTo(SimpleList<MessageEvent> to)
        {
            to.AddRange(events);
        }

        /// <summary>
        /// Events queued since the last Tick become the readable ones, and the previous set is
        /// dropped. Example: a message added after Tick in frame 5 is readable from Tick in frame 6
        /// until Tick in frame 7.
        /// </summary>
        public static void Tick()
        {
            events.Clear();
            events.AddRange(collected);
            collected.Clear();
        }

        private static void Clear()
        {
            collected.Clear();
            events.Clear();
        }
    }

    public sealed class Message_Alarm : MessageEvent
    {
        /// <summary>
        /// Queues the message only when both ends are active, the receiver is an NPC with the
        /// ReceiveAlarm think phase, and the receiver's mode is None, Idle or IdleSelected. Caller and
        /// receiver must be non-null.
        /// </summary>
        public override bool Notify()
        {
            if(!caller.active)
            {
                return false;
            }
            if(!receiver.active)
            {
                return false;
            }
            if((receiver.entityType & EntityType.Npc) == 0)
            {
                return false;
            }
            var think = receiver.thinkCollection;
            if(think == null)
            {
                return false;
            }
            if(!think.Contains(ThinkPhase.ReceiveAlarm))
            {
                return false;
            }
            if(receiver.mode != ActionMode.None && receiver.mode != ActionMode.Idle && receiver.mode != ActionMode.IdleSelected)
            {
                return false;
            }
            MessageManager.AddEvent(this);
            // Moving the receiver out of None, Idle and IdleSelected makes any later alarm or help
            // message to it fail until its mode is reset.
            receiver.mode = ActionMode.ReceiveAlarm;
            return true;
        }

        public IModelEntity caller;
        public IModelEntity receiver;
        public IModelEntity wanted;
        public Vector3      location;
        public Status       status;


    }

    /// <summary>
    /// The sides are set with Set and must be non-null when Notify runs. Notify queues the message
    /// without changing either side's mode.
    /// </summary>
    public sealed class Message_Attack : MessageEvent
    {
        public IModelEntity sideA { get; private set; }
        public IModelEntity sideB { get; private set; }

        public Message_Attack Set(IModelEntity a, IModelEntity b)
        {
            sideA = a;
            sideB = b;
            return this;
        }

        public void Clear()
        {
            sideA = null;
            sideB = null;
        }

        public override bool Notify()
        {
            if(!sideA.active)
            {
                return false;
            }
            if(!sideB.active)
            {
                return false;
            }
            MessageManager.AddEvent(this);
            return true;
        }
    }

    public sealed class Message_Help : MessageEvent
    {
        public IModelEntity caller;
        public IModelEntity receiver;
        public IModelEntity wanted;
        public Status       status;

        /// <summary>
        /// Runs the alarm checks except the NPC type test. receiver.thinkCollection must be
        /// non-null, because it is used without a check.
        /// </summary>
        public override bool Notify()
        {
            if(!caller.active)
            {
                return false;
            }
            if(!receiver.active)
            {
                return false;
            }
            if(!receiver.thinkCollection.Contains(ThinkPhase.ReceiveHelp))
            {
                return false;
            }
            if(receiver.mode != ActionMode.None && receiver.mode != ActionMode.Idle && receiver.mode != ActionMode.IdleSelected)
            {
                return false;
            }
            MessageManager.AddEvent(this);
            receiver.mode = ActionMode.ReceiveHelp;
            return true;
        }
    }

    /// <summary>
    /// wind holds the sum from the last update, so units added or removed show up only after the
    /// next update.
    /// </summary>
    public static class WindCollection
    {
        private static List<IWindUnit> s_units;
        public static Vector2 wind { get; private set;}
        /// <summary>
        /// Each handler is removed before being added so it is hooked only once. Clearing entities
        /// empties the unit list.
        /// </summary>
        static WindCollection()
        {
            s_units = new List<IWindUnit>();
            EntityManager.ClearCallback -= s_units.Clear;
            EntityManager.ClearCallback += s_units.Clear;
            EntityManager.onBeforeUpdate -= tick;
            EntityManager.onBeforeUpdate += tick;
        }

        public static void Add(IWindUnit unit)
        {
            // A unit added twice is counted twice in the sum.
            s_units.Add(unit);
        }

        public static void Remove(IWindUnit unit)
        {
            s_units.Remove(unit);
        }

        public static bool Empty()
        {
            return s_units.Count == 0;
        }

        private static void tick()
        {
            var v = Vector2.zero;
            for(int i = 0; i < s_units.Count; i++)
            {
                v += s_units[i].wind;
            }
            wind = v;
        }
    }
}
