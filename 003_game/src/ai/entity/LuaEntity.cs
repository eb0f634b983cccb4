/*
 * A ModelEntity exposed to Lua through XLua, constructible only inside its assembly.
 */
using XLua;

namespace game.ai.entity
{
    [LuaCallCSharp]
    public class LuaEntity : ModelEntity
    {
        internal LuaEntity()
        {
        }
    }
}
