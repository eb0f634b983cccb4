/*
 * write compares the calling thread with the one stored by Release, then either logs at once by
 * level or enqueues under a lock. Release drains that queue on its own thread.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace pure.utils.debug
{
    /// <summary>
    /// Logs through UnityEngine.Debug. Once Release runs (the game loop calls it each frame),
    /// messages from other threads are queued and written by the next Release on the loop's
    /// thread. The bool overloads log only when the flag is true.
    /// </summary>
    public static class GlobalLogger
    {
        private static System.Threading.Thread s_main;
        private static readonly Queue<KeyValuePair<LogType, object>> s_pending = new Queue<KeyValuePair<LogType, object>>();

        private static void write(LogType type, object msg)
        {
            // Before the first Release, s_main is null, so every thread logs directly.
            if (s_main != null && System.Threading.Thread.CurrentThread != s_main)
            {
                lock (s_pending) s_pending.Enqueue(new KeyValuePair<LogType, object>(type, msg));
                return;
            }
            if (type == LogType.Error) Debug.LogError(msg);
            else if (type == LogType.Warning) Debug.LogWarning(msg);
            else Debug.Log(msg);
        }

        public static void Log(object msg) { write(LogType.Log, msg); }

        public static void Log(bool enable, object msg) { if (enable) write(LogType.Log, msg); }

        public static void Warn(object msg) { write(LogType.Warning, msg); }

        public static void Warn(bool enable, object msg) { if (enable) write(LogType.Warning, msg); }

        public static void Error(object msg) { write(LogType.Error, msg); }

        public static void Error(object msg, Object context) { write(LogType.Error, msg); }

        public static void Error(bool enable, object msg) { if (enable) write(LogType.Error, msg); }

        public static void Release()
        {
            // Storing the current thread first means the drained messages pass write's check and
            // are logged, not queued again.
            s_main = System.Threading.Thread.CurrentThread;
            while (true)
            {
                KeyValuePair<LogType, object> item;
                // The lock is held only to dequeue, so other threads can keep enqueuing while a
                // message is written. The loop ends when the queue is empty.
                lock (s_pending)
                {
                    if (s_pending.Count == 0) return;
                    item = s_pending.Dequeue();
                }
                write(item.Key, item.Value);
            }
        }

        public static void AppendIndent(StringBuilder builder, int count, string indent)
        {
            // A count of zero or less appends nothing.
            for (int i = 0; i < count; i++) builder.Append(indent);
        }
    }
}
