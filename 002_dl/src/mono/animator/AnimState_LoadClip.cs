/*
 * Declares AnimState_LoadClip as a sealed, member-less subclass of AnimStateLoadClip_Dll.
 */
using game.mono.animator;
using pure.assetdb;
using pure.lua;

namespace mono.animator
{
    public sealed class AnimState_LoadClip : AnimStateLoadClip_Dll
    {
        
    }
}
