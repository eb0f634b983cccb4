/*
 * Declares AnimState_FxTree as a sealed, member-less subclass of AnimStateFxTree_Dll.
 */
using game.mono.animator;
using pure.lua;

namespace mono.animator
{
    public sealed class AnimState_FxTree : AnimStateFxTree_Dll
    {
        
    }
}
