/*
 * Sealed subclass of PixelDisperImage_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class PixelDisperImage : PixelDisperImage_Dll
    {
    }
}
