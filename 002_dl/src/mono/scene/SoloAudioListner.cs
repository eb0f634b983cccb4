/*
 * Declares sealed SoloAudioListner, adding no members to its base SoloAudioListner_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class SoloAudioListner : SoloAudioListner_Dll
    {
    }
}
