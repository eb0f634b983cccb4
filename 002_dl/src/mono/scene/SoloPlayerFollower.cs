/*
 * Declares sealed SoloPlayerFollower, adding no members to its base SoloPlayerFollower_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class SoloPlayerFollower : SoloPlayerFollower_Dll
    {
    }
}
