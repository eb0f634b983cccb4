/*
 * Declares sealed Plot, adding no members to its base Plot_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class Plot : Plot_Dll
    {
    }
}
