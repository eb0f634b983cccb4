/*
 * Declares sealed FxAudio, adding no members to its base FxAudio_Dll.
 */
using pure.scene.asset;

namespace mono.scene
{
    public sealed class FxAudio : FxAudio_Dll
    {
    }
}
