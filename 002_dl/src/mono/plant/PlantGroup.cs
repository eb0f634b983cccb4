/*
 * Declares sealed PlantGroup, adding no members to its base PlantGroup_Dll.
 */
using game.mono.plant;

namespace mono.plant
{
    public sealed class PlantGroup : PlantGroup_Dll
    {
    }
}
