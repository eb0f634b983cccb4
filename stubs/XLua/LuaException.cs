// Replacement for the xLua runtime: the error raised for Lua failures, plus the logger hook
using System;

namespace XLua
{
    public class LuaException : Exception
    {
        public LuaException(string message) : base(message)
        {
        }
    }

    public interface ILuaLogger
    {
        void Log(string msg);
        void LogWarning(string msg);
        void LogError(string msg);
    }

    public static class StaticLuaCallbacks
    {
        public static ILuaLogger logger;
    }
}
