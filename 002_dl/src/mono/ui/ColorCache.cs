/*
 * Declares sealed ColorCache, adding no members to its base ColorCache_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class ColorCache : ColorCache_Dll
    {
    }
}
