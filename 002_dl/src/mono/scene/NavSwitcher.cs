/*
 * Declares sealed NavSwitcher, adding no members to its base NavSwitcher_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class NavSwitcher : NavSwitcher_Dll
    {
    }
}
