/*
 * Declares AnimPreloader as a sealed, member-less subclass of AnimPreloader_Dll.
 */
using game.mono.animator;

namespace mono.animator
{
    public sealed class AnimPreloader : AnimPreloader_Dll
    {
        
    }
}
