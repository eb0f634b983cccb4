/*
 * Declares AnimState_Effect as a sealed, member-less subclass of AnimStateEffect_Dll.
 */
using game.mono.animator;
using pure.assetdb;
using pure.lua;
using UnityEngine;

namespace mono.animator
{
    public sealed class AnimState_Effect : AnimStateEffect_Dll
    {
        
    }
}
