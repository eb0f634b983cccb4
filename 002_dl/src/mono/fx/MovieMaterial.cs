/*
 * Declares sealed MovieMaterial, adding no members to its base MovieMaterial_Dll.
 */
using game.mono.fx;

namespace mono.fx
{
    public sealed class MovieMaterial : MovieMaterial_Dll
    {
    }
}
