/*
 * Declares sealed AnimatorStarter, adding no members to its base AnimatorStarter_Dll.
 */
using game.mono.data;

namespace mono.data
{
    public sealed class AnimatorStarter : AnimatorStarter_Dll
    {
    }
}
