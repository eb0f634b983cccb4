/*
 * Times and logs nested startup steps. Creating an EntryPrint calls Push, which makes an EntryStep
 * with the context's ITreeTask indent and starts its stopwatch. Disposing the EntryPrint calls
 * Pop, which stops that step. The static policy flags decide where step lines go: the Unity log
 * (QueueStep with OutputLog) or the shared full buffer (QueueFull). When the open-step count falls
 * back to zero, the buffer is logged and written to a cache file. All of this state is static and
 * shared, so every Push must be matched by one Pop.
 */
using pure.assetdb;
using pure.stateMachine;
using pure.utils.debug;
using pure.utils.fileTools;
using pure.utils.memory;
using System;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace game.entry
{

    public static class EntryMonitor
    {
        public static EntryLogPolicy policy;
        private const int INDENT_WIDTH = 4;

        class EntryStep
        {
            internal string message;
            internal object context;
            internal int indent;
            private Stopwatch _watcher;

            internal EntryStep Start()
            {
                _watcher = new Stopwatch();
                _watcher.Start();
                var msg = stringfy(" Start ", true);
                if ((policy & EntryLogPolicy.QueueStep) != 0)
                {
                    Log(msg);
                }

                if ((policy & EntryLogPolicy.QueueFull) != 0)
                {
                    s_fullinfo.AppendLine(msg);
                }

                return this;
            }

            /// <summary>
            /// Shared by all steps and cleared at the start of each stringfy call, so it only ever
            /// holds the line being formatted.
            /// </summary>
            private static StringBuilder h_builder = new StringBuilder();

            internal void Stop()
            {
                _watcher.Stop();
                var str = $" Stop, Cost :{_watcher.ElapsedMilliseconds}";
                str = stringfy(str, false);
                if ((policy & EntryLogPolicy.QueueStep) != 0)
                {
                    Log(str);
                }

                if ((policy & EntryLogPolicy.QueueFull) != 0)
                {
                    s_fullinfo.AppendLine(str);
                }
            }

            /// <summary>
            /// Builds "|", then indent × 4 spaces (indent 2 gives 8), then "[TypeName] ", then
            /// extra. A non-empty message adds a new line with the same indent. Stop lines also get
            /// a memory sample when SampleMemroy is set.
            /// </summary>
            private string stringfy(string extra, bool start)
            {
                h_builder.Clear();
                h_builder.Append("|");
                if (indent > 0)
                {
                    GlobalLogger.AppendIndent(h_builder, indent * INDENT_WIDTH, " ");
                }

                h_builder.Append($"[{context.GetType().Name}] ");
                h_builder.Append(extra);
                if (!string.IsNullOrEmpty(message))
                {
                    h_builder.AppendLine();
                    if (indent > 0)
                    {
                        GlobalLogger.AppendIndent(h_builder, indent * INDENT_WIDTH, " ");
                    }

                    h_builder.AppendLine(message);
                }

                if (!start && (policy & EntryLogPolicy.SampleMemroy) != 0)
                {
                    MemProfile.SampleMemory(h_builder);
                }
                return h_builder.ToString();
            }
        }

        /// <summary>
        /// Writes nothing unless OutputLog is set; the optional Unity object is passed through as
        /// the log context.
        /// </summary>
        public static void Log(string msg,UnityEngine.Object context = null)
        {
            //print
            if ((policy & EntryLogPolicy.OutputLog) == 0) return;
            Debug.Log(msg,context);
        }

        private static StringBuilder s_fullinfo = new StringBuilder();

        /// <summary>
        /// Resets the buffer and the open-step count without stopping any steps that are still
        /// open.
        /// </summary>
        public static void Clear()
        {
            s_fullinfo.Clear();
            s_count = 0;
        }

        private const EntryLogPolicy s_queue_log =
            EntryLogPolicy.QueueStep | EntryLogPolicy.QueueFull;


        /// <summary>
        /// Counts steps pushed and not yet popped; the full buffer is flushed only when this
        /// returns to zero.
        /// </summary>
        private static int s_count = 0;
        internal static object Push(object context, string message = null)
        {
            // With neither queue flag set, no step is made and null is returned, and EntryPrint
            // then skips its Pop.
            if ((policy & s_queue_log) == 0)
            {
                return null;
            }

            if (string.IsNullOrEmpty(message))
            {
                message = string.Empty;
            }
            var indent = 0;
            // Contexts that are not ITreeTask log at indent 0.
            if (context is ITreeTask task)
            {
                indent = task.indent;
            }
            var step = new EntryStep
            {
                context = context,
                message = message,
                indent = indent
            }.Start();
            s_count++;
            return step;
        }

        private static void write_log(string str)
        {
            if ((policy & EntryLogPolicy.OutputFile) == 0)
            {
                return;
            }
            FileTools.WriteFile(FileTools.persistentCachePath + $"/game_login.log", str);
        }

        /// <summary>
        /// Returns early unless no steps are open. The buffer is logged and written to
        /// game_login.log only when QueueFull is set, then cleared either way.
        /// </summary>
        private static void close_queue()
        {
            if (s_count != 0) return;
            
            if ((policy & EntryLogPolicy.QueueFull) != 0)
            {
                //write log
                var str = s_fullinfo.ToString();
                Log(str);
                write_log(str);
            }

            s_fullinfo.Clear();
        }
        public static void Pop(object o)
        {
            if ((policy & s_queue_log) == 0)
            {
                return;
            }
            // The count drops even when o is not an EntryStep, so any value handed back here
            // counts as one closed step.
            s_count--;
            if (o is EntryStep es)
            {
                es.Stop();
            }

            if (s_count == 0)
            {
                close_queue();
            }
        }
    }
    
    /// <summary>
    /// Scope guard for one monitor step: create it at the top of a using block, and the end of the
    /// block pops the step. Dispose clears _step, so a second Dispose does nothing.
    /// </summary>
    internal class EntryPrint : IDisposable
    {
        private object _step;

        internal EntryPrint(object o, string m = null)
        {
            _step = EntryMonitor.Push(o, m);
        }
        public void Dispose()
        {
            if (_step != null)
            {
                EntryMonitor.Pop(_step);
            }

            _step = null;
        }
    }

}
