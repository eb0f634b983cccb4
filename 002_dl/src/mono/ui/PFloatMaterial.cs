/*
 * Sealed subclass of PFloatMaterial_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class PFloatMaterial : PFloatMaterial_Dll
    {
    }
}
