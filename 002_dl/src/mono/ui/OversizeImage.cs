/*
 * Sealed subclass of OversizeImage_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class OversizeImage : OversizeImage_Dll
    {
    }
}
