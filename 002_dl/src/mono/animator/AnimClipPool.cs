/*
 * Declares AnimClipPool as a sealed, member-less subclass of AnimClipPool_Dll.
 */
using game.mono.animator;
using pure.assetdb;
using pure.lua;

namespace mono.animator
{
    public sealed class AnimClipPool : AnimClipPool_Dll
    {
        
    }
}
