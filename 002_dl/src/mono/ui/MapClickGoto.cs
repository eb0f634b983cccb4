/*
 * Sealed subclass of MapClickGoto_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapClickGoto : MapClickGoto_Dll
    {
    }
}
