/*
 * Sealed subclass of PVocalSource_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class PVocalSource : PVocalSource_Dll
    {
    }
}
