/*
 * Sealed subclass of PreloadSlider_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class PreloadSlider : PreloadSlider_Dll
    {
    }
}
