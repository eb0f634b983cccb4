/*
 * Sealed subclass of PaneContentSize_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class PaneContentSize : PaneContentSize_Dll
    {
    }
}
