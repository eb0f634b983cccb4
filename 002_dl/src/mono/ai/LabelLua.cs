/*
 * Declares sealed LabelLua, adding no members to its base LabelLua_Dll.
 */
using game.ai.entity;

namespace mono.ai
{
    public sealed class LabelLua : LabelLua_Dll
    {
    }
}
