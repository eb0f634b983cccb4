/*
 * Sealed subclass of PToggle_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class PToggle : PToggle_Dll
    {
    }
}
