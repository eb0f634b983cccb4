/*
 * Sealed subclass of ScrollViewSync_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class ScrollViewSync : ScrollViewSync_Dll
    {
    }
}
