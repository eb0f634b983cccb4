/*
 * Declares sealed ShadowProjector, adding no members to its base ShadowProjector_Dll.
 */
using game.mono.shadow;

namespace mono.shadow
{
    public sealed class ShadowProjector : ShadowProjector_Dll
    {
    }
}
