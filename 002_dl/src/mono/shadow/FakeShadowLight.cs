/*
 * Declares sealed FakeShadowLight, adding no members to its base FakeShadowLight_Dll.
 */
using game.mono.shadow;

namespace mono.shadow
{
    public sealed class FakeShadowLight : FakeShadowLight_Dll
    {
    }
}
