/*
 * Lua callback and runner interfaces, a file reader with progress, and generic pair and triple
 * structs.
 */
using System.Collections;

namespace pure.lua
{
    /// <summary>
    /// CSharpCallLua lets xLua generate an adapter so a Lua table can serve as this interface, and
    /// BlackList leaves Dispose out of that adapter.
    /// </summary>
    [XLua.CSharpCallLua]
    public interface ILuaActionCallBack
    {
        void onComplete();
        [XLua.BlackList]
        void Dispose();
    }

    internal interface ILuaReader
    {
        IEnumerator ReadFile();
        float progress { get; }
    }

    public interface ILuaRunner
    {
        void Enter();
    }

    public struct LuaStruct<T, T1>
    {
        public T value0;
        public T1 value1;
    }

    public struct LuaStruct<T0, T1, T2>
    {
        public T0 value0;
        public T1 value1;
        public T2 value2;
    }
}
