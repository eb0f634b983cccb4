/*
 * Sealed subclass of PButton_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class PButton : PButton_Dll
    {
    }
}
