/*
 * Declares sealed IsoRenderQueue, adding no members to its base IsoRenderQueue_Dll.
 */
using game.mono.isometric;

namespace mono.isometric
{
    public sealed class IsoRenderQueue : IsoRenderQueue_Dll
    {
    }
}
