// Stand-in for the Unity engine: AudioSource, AudioClip and Font (data holders, no sound)
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int frequency { get; internal set; } = 44100;
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get; private set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public int priority { get; set; } = 128;

        public void PlayDelayed(float delay)
        {
            Play();
        }

        public void Play()
        {
            // isPlaying stays true until Stop, since nothing plays, whereas Unity clears it when a
            // non-looping clip ends.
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
