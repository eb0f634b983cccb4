// Stand-in for the Unity engine: AudioSource, AudioClip and Font (data holders, no sound)
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int frequency { get; internal set; } = 44100;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip;
        }

        public void Play(ulong delay)
        {
            Play();
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class Font : Object
    {
    }
}
