/*
 * Sealed subclass of PToggleGroup_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class PToggleGroup : PToggleGroup_Dll
    {
    }
}
