/*
 * Keeps the registry that maps tutor keys to live TutorRegister components, along with listeners
 * told whenever a registration is accepted. Registers add themselves on Start, and FocusArrow
 * looks them up through TryGet. Listeners are body and method pairs, kept unique by the comparer
 * and run in order with their body as the argument. Tick advances ArrowQueue, which is also
 * cleared when EntityManager signals a clear.
 */
using System;
using System.Collections.Generic;
using game.ai.machine;
using game.manager;
using pure.lua;
using pure.ticker;
using pure.utils.events;
using XLua;

namespace game.tutor
{
    [LuaCallCSharp,LuaNameSpace]
    public static class TutorCenter
    {
        private class EventEntry
        {
            internal object body;
            internal Action<object> method;
        }
        
        /// <summary>
        /// The hash uses only the body, so entries for one body with different methods share a hash
        /// and are told apart by Equals.
        /// </summary>
        private class Comparer : IEqualityComparer<EventEntry>
        {
            public bool Equals(EventEntry x, EventEntry y)
            {
                if (ReferenceEquals(x,y)) {
                    return true;
                }

                if (x == null || y == null) {
                    return false;
                }
                // == on object compares references, so two equal boxed values count as different
                // bodies.
                return x.body == y.body &&
                    Equals(x.method, y.method);
            }

            public int GetHashCode(EventEntry obj)
            {
                return obj.body.GetHashCode();
            }
        }
        
        private class EventQueue : UpdateList<EventEntry, double>
        {
            internal EventQueue()
            {
                equalitor = new Comparer();
            }
            protected override void OnExecute(IList<EventEntry> queue, double now)
            {
                // iMax is taken once, so entries added while the loop runs are not reached in this
                // pass.
                for (int i = 0, iMax = queue.Count; i < iMax; i++)
                {
                    if (disposed)
                    {
                        break;
                    }
                    if (queue[i] != null) {
                        queue[i].method(queue[i].body);
                    }
                }
            }
        }

        private static void on_leave_scene()
        {
            ArrowQueue.Clear();
        }

        private static Dictionary<string,TutorRegister> m_cache = new Dictionary<string, TutorRegister>();
        private static EventQueue m_events = new EventQueue();
        static TutorCenter()
        {
            EntityManager.ClearCallback -= on_leave_scene;
            EntityManager.ClearCallback += on_leave_scene;
        }

        [BlackList]
        public static void AddListener(object body, Action<object> method)
        {
            var e =new EventEntry() {
                body = body,
                method = method
            };
            // Contains uses the comparer, so registering the same body and method twice stores one
            // entry.
            if (!m_events.Contains(e)) {
                m_events.Add(e);
            }
        }

        [LuaNameSpace]
        public static void AddListener(object body, LuaFunction call)
        {
            AddListener(body, call.Cast<Action<object>>());
        }

        [BlackList]
        public static void RemoveListener(object body, Action<object> method)
        {
            var e =new EventEntry() {
                body = body,
                method = method
            };
            // The stored entry is looked up first because the new instance is a different object
            // from the one in the queue.
            var s = m_events.Find(e);
            if (s != null) {
                m_events.Remove(s);
            }
        }

        [LuaNameSpace]
        public static void RemoveListener(object body, LuaFunction call)
        {
            RemoveListener(body, call.Cast<Action<object>>());
        }

        private static void invoke_events()
        {
            // OnExecute ignores the time argument, so 0 is passed.
            m_events.Execute(0d);
        }
        
        [LuaNameSpace]
        public static void Register(string key,TutorRegister comp)
        {
            // The first registration of a key wins while it lives; later ones are ignored and
            // fire nothing, and a destroyed one is replaced.
            // Listeners run after the entry is in m_cache, so TryGet already finds it.
            if (!m_cache.TryGetValue(key, out var old) || !old)
            {
                m_cache[key] = comp;
                invoke_events();
            }
        }
        [LuaNameSpace]
        public static bool TryGet(string key,out TutorRegister comp)
        {
            // A stored but destroyed component gives false, through Unity's object-to-bool check.
            return m_cache.TryGetValue(key, out comp) && comp;
        }
        
        [BlackList]
        public static void Tick(double now)
        {
            ArrowQueue.UpdateNow(now);
        }
    }
}
