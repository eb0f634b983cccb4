/*
 * Declares sealed ReflectCamera, adding no members to its base ReflectCamera_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class ReflectCamera : ReflectCamera_Dll
    {
    }
}
