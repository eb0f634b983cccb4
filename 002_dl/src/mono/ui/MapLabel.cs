/*
 * Sealed subclass of MapLabel_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapLabel : MapLabel_Dll
    {
    }
}
