/*
 * Sealed subclass of MapGuideRange_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapGuideRange : MapGuideRange_Dll
    {
    }
}
