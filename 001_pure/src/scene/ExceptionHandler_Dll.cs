/*
 * Collects error, exception and assert messages from Unity's threaded log event and writes them in
 * batches to an hourly file, to a Lua function, or to both, as logStorage selects. Awake routes
 * the event through the static logCallback to on_log, which filters entries and queues them under
 * a lock. A coroutine started on the main thread flushes the queue one frame later, and OnDisable
 * flushes whatever is left. Identical entries are counted for the component's lifetime and dropped
 * once their count passes maxSameCount.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using pure.lua;
using pure.ticker;
using pure.utils;
using pure.utils.fileTools;
using pure.utils.json;
using pure.utils.task;

using UnityEngine;

using LuaFunction = XLua.LuaFunction;
using LuaTable = XLua.LuaTable;

namespace pure.scene
{
    public abstract class ExceptionHandler_Dll : MonoBehaviour
    {
        /// <summary>
        /// Supplies the scene text stored with each entry; when null, entries record a fixed
        /// placeholder.
        /// </summary>
        public static GetSceneInfoCallback sceneInfoRetriever;
        /// <summary>
        /// When set, it receives every accepted error instead of the queue, so nothing goes to file
        /// or Lua while it is assigned.
        /// </summary>
        public static HotfixExceptionCallback hotfixCallback;

        [System.Flags]
        public enum LogStorage
        {
            File = 1,
            Lua = 2,
        }

        private class Slot
        {
            internal string message;
            internal string stackTrace;
            internal string scene;
            internal long time;
            internal int type;

            /// <summary>
            /// Builds the duplicate key from message, scene and stack only, so entries that differ
            /// just in time or type count as the same.
            /// </summary>
            internal string content(StringBuilder sb)
            {
                sb.Clear();
                sb.AppendLine("[message]: " + message);
                sb.AppendLine("[scene]: " + scene);
                sb.AppendLine("[stack trace]: " + stackTrace);
                return sb.ToString();
            }

            /// <summary>
            /// Appends the full file form, with time and numeric type, to the caller's builder
            /// without clearing it, so many slots share one buffer.
            /// </summary>
            internal void tobuffer(StringBuilder sb)
            {
                sb.AppendLine("[time]: " + SystemTime.FromStamp(time).ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(string.Format("[type]: {0}", type));
                sb.AppendLine("[message]: " + message);
                sb.AppendLine("[scene]: " + scene);
                sb.AppendLine("[stack trace]: " + stackTrace);
            }

            internal JsonObject ToJson()
            {
                return new JsonObject()
                {
                    ["message"] = message,
                    ["type"] = type,
                    ["scene"] = scene,
                    ["stackTrace"] = stackTrace,
                    ["time"] = time,
                };
            }
        }

        private static UnityEngine.Application.LogCallback s_logcallback;

        /// <summary>
        /// Adding removes the handler first, so subscribing the same delegate twice still leaves
        /// one copy that runs once per log.
        /// </summary>
        public static event UnityEngine.Application.LogCallback logCallback
        {
            add
            {
                s_logcallback -= value;
                s_logcallback += value;
            }
            remove
            {
                s_logcallback -= value;
            }
        }

        public static void InvokeLog(string content, string stack, LogType type)
        {
            if (s_logcallback != null)
            {
                s_logcallback(content, stack, type);
            }
        }

        /// <summary>
        /// Non-null while a flush is scheduled, so later errors in the same frame do not start
        /// another coroutine.
        /// </summary>
        private Coroutine _delay;
        private Queue<Slot> _queue = new Queue<Slot>();
        private readonly Dictionary<string, int> _history = new Dictionary<string, int>();
        private LuaFunction _push_to_lua;

        /// <summary>
        /// Caches push_log from the error_center Lua module, but only when Lua storage is on and
        /// the Lua state exists and is not disposed, so every flush retries the lookup until it
        /// succeeds.
        /// </summary>
        private void ensure_lua()
        {
            if ((logStorage & LogStorage.Lua) == 0) return;
            if (_push_to_lua) return;
            var ls = LuaManager.luaState;
            if (ls == null || ls.disposed) return;
            var t = LuaManager.Require<LuaTable>("error_center");
            _push_to_lua = t.Get<LuaFunction>("push_log");
        }

        protected void Awake()
        {
            if (logStorage != 0)
            {
                UnityEngine.Application.logMessageReceivedThreaded += InvokeLog;
                logCallback += on_log;
            }
        }

        protected void OnDestroy()
        {
            UnityEngine.Application.logMessageReceivedThreaded -= InvokeLog;
            logCallback -= on_log;
        }

        private bool ignoreable(string content)
        {
            if (string.IsNullOrEmpty(content)) return true;
            foreach (var ignore in ignores)
            {
                if (content.Contains(ignore)) return true;
            }
            return false;
        }

        private void on_log(string condition, string trackBack, LogType type)
        {
            if (string.IsNullOrEmpty(condition)) return;
            if (type != LogType.Error && type != LogType.Exception && type != LogType.Assert) return;
            if (ignoreable(condition)) return;
            if (hotfixCallback != null)
            {
                hotfixCallback.Invoke(condition, trackBack, type);
                return;
            }
            lock (_queue)
            {
                // Assert gives type 3, Error gives 2, and Exception, the only other type that
                // reaches here, gives 4; the scene text is read at log time, on the logging
                // thread.
                _queue.Enqueue(new Slot()
                {
                    time = SystemTime.timeStamp,
                    type = type == LogType.Assert ? 3 : type == LogType.Error ? 2 : 4,
                    message = condition,
                    stackTrace = trackBack,
                    scene = fetch_scene_info(),
                });
            }
            // Only the main thread starts the coroutine, so entries queued from other threads wait
            // for a later main-thread error or for OnDisable.
            if (ThreadSystem.isMainThread && _delay == null)
            {
                _delay = StartCoroutine(handle_error());
            }
        }

        private IEnumerator handle_error()
        {
            // Waiting one frame lets every error raised in the current frame join a single batch.
            yield return null;
            _delay = null;
            flush_queue();
        }

        private static string fetch_scene_info()
        {
            if (sceneInfoRetriever != null)
            {
                return sceneInfoRetriever();
            }
            return "<no scene info>";
        }

        public LogStorage logStorage = LogStorage.File;
        /// <summary>
        /// Cap per distinct entry: with 100, the 101st identical entry is counted but neither
        /// written nor sent.
        /// </summary>
        public int maxSameCount = 100;
        public string[] ignores = new string[0];


        private static readonly StringBuilder s_builder = new StringBuilder();
        private static readonly StringBuilder s_tools = new StringBuilder();
        private static readonly JsonArray s_lualog = new JsonArray();

        private void flush_queue()
        {
            lock (_queue)
            {
                if (_queue.Count == 0) return;
                s_builder.Clear();
                s_lualog.Clear();
                ensure_lua();
                while (_queue.Count > 0)
                {
                    var slot = _queue.Dequeue();
                    var content = slot.content(s_tools);
                    int count;
                    // Counts are never reset, so the cap applies over the whole life of the
                    // component, not per batch.
                    if (_history.TryGetValue(content, out count))
                    {
                        _history[content] = count + 1;
                    }
                    else
                    {
                        _history[content] = 1;
                    }
                    if (_history[content] <= maxSameCount)
                    {
                        if ((logStorage & LogStorage.File) != 0)
                        {
                            slot.tobuffer(s_builder);
                            s_builder.AppendLine("-------------------------------------");
                        }
                        if (_push_to_lua)
                        {
                            s_lualog.Add(slot.ToJson());
                        }
                    }
                }
                if (s_builder.Length > 0)
                {
                    write_file(s_builder.ToString());
                }
                if (s_lualog.Count > 0 && _push_to_lua)
                {
                    // The whole batch goes to Lua in one call, as a single JSON array converted to
                    // a Lua value.
                    _push_to_lua.Action(JsonLua.ToLua(s_lualog));
                }
                s_builder.Clear();
                s_lualog.Clear();
            }
        }

        private static void write_file(string content)
        {
            // The name changes every local hour, so all appends within an hour share one file in
            // the error folder.
            string name = System.DateTime.Now.ToString("yyyy_MM_dd HH");
            string logpath = FileTools.persistentRuntimePath + "/error/" + name + ".log";
            var parent = Path.GetDirectoryName(logpath);
            if (string.IsNullOrEmpty(parent)) return;
            if (!Directory.Exists(parent))
            {
                Directory.CreateDirectory(parent);
            }
            File.AppendAllText(logpath, content);
        }

        protected void OnDisable()
        {
            // Flushes before stopping coroutines so queued entries are kept, then clears _delay so
            // the next main-thread error schedules a new flush.
            flush_queue();
            StopAllCoroutines();
            _delay = null;
        }
    }
}
