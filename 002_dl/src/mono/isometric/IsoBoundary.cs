/*
 * Declares sealed IsoBoundary, adding no members to its base IsoBoundary_Dll.
 */
using game.mono.isometric;

namespace mono.isometric
{
    public sealed class IsoBoundary : IsoBoundary_Dll
    {
    }
}
