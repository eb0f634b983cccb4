/*
 * Declares sealed IsoCameraSetting, adding no members to its base IsoCameraSetting_Dll.
 */
using game.cam;

namespace mono.cam
{
    public sealed class IsoCameraSetting : IsoCameraSetting_Dll
    {
    }
}
