/*
 * Plays a list of video clips one after another into a RawImage, loading each by URL through a
 * VideoPlayer. The play coroutine steps play_clip for each entry, which copies the current frame
 * to the image every frame. When a clip ends, play raises the listener event with the object name
 * and the clip index. Playback starts on enable when playOnAwake is set, and code can start or
 * stop it through IValueField<bool>. Listeners can be C# delegates or Lua functions. While no
 * texture is set, the mesh is emptied so nothing is drawn.
 */
using System;
using System.Collections;
using pure;
using pure.assetdb;
using pure.refactor;
using pure.ui;
using pure.utils.events;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Video;
using XLua;

namespace game.ui
{
    //exclude_code_macro    game
    public abstract class RawVideoQueue_Dll : UIBehaviour, IUIChangable<int>, IValueField<bool>, IMeshModifier
    {
        [AssetPtr(typeof(VideoClip))]
        public AssetPtr[] clipPtrs = new AssetPtr[0];

        public bool playOnAwake = true;

        [SerializeField]
        private VideoPlayer _videoPlayer;

        [SerializeField]
        private RawImage _rawImage;

        [BlackList]
        public AudioSource audioSource;

        private bool _playing;
        private SimpleEvent<string, int> _event = new SimpleEvent<string, int>();

        /// <summary>
        /// x is the time to jump back to and y is how many seconds before the end the jump happens;
        /// used only when the player loops.
        /// </summary>
        [SerializeField]
        [BlackList]
        public Vector2 loopRange;

        protected override void Awake()
        {
            if (!_videoPlayer)
            {
                _videoPlayer = GetComponent<VideoPlayer>();
            }

            if (!_rawImage)
            {
                _rawImage = GetComponent<RawImage>();
            }

            // This component starts playback itself, so the player must not start on its own.
            _videoPlayer.playOnAwake = false;
        }

        protected override void OnEnable()
        {
            // Nothing starts without clips, and playOnAwake is checked on every enable, not just
            // the first.
            if (clipPtrs == null || clipPtrs.Length == 0)
            {
                return;
            }

            if (playOnAwake)
            {
                StartCoroutine(play());
            }
        }

        private IEnumerator play_clip(AssetPtr clip)
        {
            _videoPlayer.source = VideoSource.Url;
            _videoPlayer.url = Asset_Video.URL((string)clip);
            _videoPlayer.Prepare();
            // Preparation is polled each frame; Play is only called once the URL has loaded.
            while (!_videoPlayer.isPrepared)
            {
                yield return null;
            }

            _videoPlayer.Play();
            // Waits for the first frame texture before entering the playback loop.
            while (!_videoPlayer.texture)
            {
                yield return null;
            }

            var len = _videoPlayer.length;
            var loop = _videoPlayer.isLooping;
            var retry = false;
            // A clip that does not loop leaves this loop when isPlaying turns false; a looping one
            // stays until stopped.
            while (_videoPlayer.isPlaying)
            {
                // Example: with length 10 and loopRange (2, 1), once time reaches 9 it seeks to 2;
                // retry blocks another seek until time reads below 9 again.
                if (loop && _videoPlayer.time >= len - loopRange.y && !retry)
                {
                    _videoPlayer.time = loopRange.x;
                    retry = true;
                }

                if (loop && _videoPlayer.time < (len - loopRange.y)) retry = false;
                var at = _videoPlayer.texture;
                if (at)
                {
                    _rawImage.texture = at;
                }

                yield return null;
            }

            _videoPlayer.Stop();
            _rawImage.texture = null;
        }

        private IEnumerator play()
        {
            _playing = true;
            var index = 0;
            while (index < clipPtrs.Length)
            {
                // The inner iterator is advanced by hand and yields once per step, so each clip's
                // event fires right after that clip stops.
                var e = play_clip(clipPtrs[index]);

                while (e.MoveNext())
                {
                    yield return null;
                }

                _event.Invoke(this.name, index);
                ++index;
            }

            // _playing turns false when the last clip finishes, before the short wait.
            _playing = false;
            yield return new WaitForSeconds(0.1f);
        }

        public void RemoveAllListeners()
        {
            _event.RemoveAllListeners();
        }

        protected override void OnDisable()
        {
            StopAllCoroutines();
            _videoPlayer.Stop();
            _playing = false;
            base.OnDisable();
        }

        void IValueField<bool>.SetValue(bool val)
        {
            // Any running sequence is cancelled first, so passing true always restarts from the
            // first clip.
            StopAllCoroutines();
            if (val)
            {
                StartCoroutine(play());
            }
            else
            {
                _videoPlayer.Stop();
            }

            // Set directly, so GetValue reports false as soon as playback is stopped.
            _playing = val;
        }

        bool IValueField<bool>.GetValue()
        {
            return _playing;
        }

        public void AddListener(LuaFunction call)
        {
            _event.AddListener(call.Cast<Action<string, int>>());
        }

        public void RemoveListener(LuaFunction call)
        {
            _event.RemoveListener(call.Cast<Action<string, int>>());
        }

        public void AddListener(Action<string, int> action)
        {
            _event.AddListener(action);
        }

        public void RemoveListener(Action<string, int> action)
        {
            _event.RemoveListener(action);
        }

        void IMeshModifier.ModifyMesh(Mesh mesh)
        {
        }

        void IMeshModifier.ModifyMesh(VertexHelper verts)
        {
            // With no texture, such as before the first frame or after a clip stops, all vertices
            // are removed so the RawImage draws nothing.
            if (!_rawImage.texture)
            {
                verts.Clear();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Listeners are cleared on destroy so Lua and C# callbacks are released.
            RemoveAllListeners();
        }
    }
}
