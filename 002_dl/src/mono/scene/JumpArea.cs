/*
 * Declares sealed JumpArea, adding no members to its base JumpArea_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class JumpArea : JumpArea_Dll
    {
    }
}
