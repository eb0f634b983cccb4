/*
 * Declares sealed Culling25D, adding no members to its base Culling25D_Dll.
 */
using game.mono.isomono;

namespace mono.isomono
{
    public sealed class Culling25D : Culling25D_Dll
    {
    }
}
