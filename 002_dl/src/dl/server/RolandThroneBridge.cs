using game.ai.entity;
using pure.lua;
using XLua;

namespace dl.server
{
    /// <summary>
    /// The throne's left and right occupants, set from Lua; the collect panel shows for either of them.
    /// </summary>
    [LuaCallCSharp]
    [LuaNameSpace]
    public class RolandThroneBridge
    {
        public static RolandThroneBridge instance;

        public IModelEntity entityL;
        public IModelEntity entityR;

        public static bool ShowCollect(long id)
        {
            var b = instance;
            if (b == null) return false;
            return (b.entityL != null && b.entityL.id == id) || (b.entityR != null && b.entityR.id == id);
        }
    }
}
