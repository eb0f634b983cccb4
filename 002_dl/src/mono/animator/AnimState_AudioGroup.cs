/*
 * Declares AnimState_AudioGroup as a sealed, member-less subclass of AnimStateAudioGroup_Dll.
 */
using game.mono.animator;

namespace mono.animator
{
    public sealed class AnimState_AudioGroup : AnimStateAudioGroup_Dll
    {
        
    }
}
