/*
 * Sealed subclass of MapGuidePath_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapGuidePath : MapGuidePath_Dll
    {
    }
}
