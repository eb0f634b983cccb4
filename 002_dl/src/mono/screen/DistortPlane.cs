/*
 * Declares sealed DistortPlane, adding no members to its base DistortPlane_Dll.
 */
using game.mono.screen;

namespace mono.screen
{
    public sealed class DistortPlane : DistortPlane_Dll
    {
    }
}
