/*
 * Declares sealed AreaRenderer, adding no members to its base AreaRenderer_Dll.
 */
using game.mono.area;

namespace mono.area
{
    public sealed class AreaRenderer : AreaRenderer_Dll
    {
    }
}
