/*
 * Sealed subclass of OversizeSprite_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class OversizeSprite : OversizeSprite_Dll
    {
    }
}
