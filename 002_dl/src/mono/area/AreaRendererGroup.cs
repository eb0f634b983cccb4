/*
 * Declares sealed AreaRendererGroup, adding no members to its base AreaRendererGroup_Dll.
 */
using game.mono.area;

namespace mono.area
{
    public sealed class AreaRendererGroup : AreaRendererGroup_Dll
    {
    }
}
