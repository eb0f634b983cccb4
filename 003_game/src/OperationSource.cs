/*
 * Where an input operation comes from, the scene or the UI, with Scene as the zero default.
 * GCOptimize avoids boxing when the value goes to Lua.
 */
using pure.lua;
using XLua;

namespace game
{
    namespace ai
    {
        namespace entity
        {
            [LuaCallCSharp]
            [GCOptimize]
            public enum OperationSource
            {
                Scene = 0,
                UI
            }
        }
    }
}
