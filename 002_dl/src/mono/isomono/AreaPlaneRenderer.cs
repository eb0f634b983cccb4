/*
 * Declares sealed AreaPlaneRenderer, adding no members to its base AreaPlaneRenderer_Dll.
 */
using game.mono.isomono;

namespace mono.isomono
{
    public sealed class AreaPlaneRenderer : AreaPlaneRenderer_Dll
    {
    }
}
