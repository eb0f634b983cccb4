/*
 * Declares sealed Occlusion, adding no members to its base Occlusion_Dll.
 */
using game.mono.shadow;

namespace mono.shadow
{
    public sealed class Occlusion : Occlusion_Dll
    {
    }
}
