/*
 * Declares sealed IsoCamData, adding no members to its base IsoCamData_Dll.
 */
using game.cam;

namespace mono.cam
{
    public sealed class IsoCamData : IsoCamData_Dll
    {
    }
}
