/*
 * Sealed subclass of PPolyImage_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class PPolyImage : PPolyImage_Dll
    {
    }
}
