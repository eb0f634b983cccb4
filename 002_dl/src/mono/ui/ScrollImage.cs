/*
 * Sealed subclass of ScrollImage_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class ScrollImage : ScrollImage_Dll
    {
    }
}
