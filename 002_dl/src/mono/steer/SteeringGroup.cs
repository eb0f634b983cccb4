/*
 * Declares sealed SteeringGroup, adding no members to its base SteeringGroup_Dll.
 */
using game.mono.steer;

namespace mono.steer
{
    public sealed class SteeringGroup : SteeringGroup_Dll
    {
    }
}
