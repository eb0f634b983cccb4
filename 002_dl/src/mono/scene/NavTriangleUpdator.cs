/*
 * Declares sealed NavTriangleUpdator, adding no members to its base NavTriangleUpdator_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class NavTriangleUpdator : NavTriangleUpdator_Dll
    {
    }
}
