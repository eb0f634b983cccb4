/*
 * Sealed subclass of LayoutIgore_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class LayoutIgore : LayoutIgore_Dll
    {
    }
}
