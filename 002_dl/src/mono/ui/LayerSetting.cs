/*
 * Sealed subclass of LayerSetting_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class LayerSetting : LayerSetting_Dll
    {
    }
}
