/*
 * Declares sealed LuaMono, adding no members to its base LuaMono_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class LuaMono : LuaMono_Dll
    {
    }
}
