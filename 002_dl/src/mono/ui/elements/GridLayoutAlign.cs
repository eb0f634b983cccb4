/*
 * Sealed subclass of GridLayoutAlign_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui.elements
{
    public sealed class GridLayoutAlign : GridLayoutAlign_Dll
    {
    }
}
