/*
 * Sealed subclass of LayoutContentSize_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class LayoutContentSize : LayoutContentSize_Dll
    {
    }
}
