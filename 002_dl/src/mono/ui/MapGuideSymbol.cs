/*
 * Sealed subclass of MapGuideSymbol_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapGuideSymbol : MapGuideSymbol_Dll
    {
    }
}
