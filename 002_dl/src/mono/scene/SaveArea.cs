/*
 * Declares sealed SaveArea, adding no members to its base SaveArea_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class SaveArea : SaveArea_Dll
    {
    }
}
