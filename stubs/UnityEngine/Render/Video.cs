// Stand-in for the Unity engine: UnityEngine.Video (VideoPlayer records its state, decodes nothing)
namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public class VideoClip : Object
    {
        public double length { get; internal set; }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;

        public VideoSource source { get; set; }
        public string url { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public Texture texture { get; private set; }
        public VideoClip clip { get; set; }
        public double time { get; set; }

        public double length
        {
            get { return clip ? clip.length : 0.0; }
        }

        /// <summary>
        /// The player counts as prepared at once here, while Unity prepares asynchronously; nothing
        /// here raises loopPointReached or sets texture.
        /// </summary>
        public void Prepare()
        {
            isPrepared = true;
        }

        public void Play()
        {
            isPrepared = true;
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
        }
    }
}
