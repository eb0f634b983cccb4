// Stand-in for the Unity engine: Debug logging to the console, LogType
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        static readonly object s_lock = new object();

        internal static void Write(LogType type, string message, string stackTrace)
        {
            lock (s_lock)
            {
                var w = type == LogType.Log ? Console.Out : Console.Error;
                w.WriteLine(type == LogType.Log ? message : "[" + type + "] " + message + (type == LogType.Exception ? "\n" + stackTrace : ""));
            }
            Application.Report(message, stackTrace, type);
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message?.ToString() ?? "Null", "");
        }

        /// <summary>
        /// The context object is ignored here, whereas Unity links the message to it in the Editor
        /// console.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message?.ToString() ?? "Null", "");
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message?.ToString() ?? "Null", Environment.StackTrace);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }
    }
}
