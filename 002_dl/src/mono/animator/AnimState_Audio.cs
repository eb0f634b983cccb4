/*
 * Declares AnimState_Audio as a sealed, member-less subclass of AnimStateAudio_Dll.
 */
using game.mono.animator;

namespace mono.animator
{
    public sealed class AnimState_Audio : AnimStateAudio_Dll
    {
        
    }
}
