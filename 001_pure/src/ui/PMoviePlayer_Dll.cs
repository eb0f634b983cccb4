/*
 * Plays a video clip into a RawImage through a VideoPlayer on the same object, and tells listeners
 * the object's name shortly after the clip reaches its end. Play hooks the end-of-clip callback
 * and starts a coroutine. The coroutine prepares the URL, starts playback and shows the image only
 * once a texture exists. Update then copies the player's texture into the image each frame. The
 * bool value field starts or stops playback, the string value field sets the clip path, and Lua
 * functions subscribe to the completion event.
 */
using System;
using System.Collections;
using pure.assetdb;
using pure.refactor;
using pure.utils.events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using XLua;

namespace pure.ui
{
    [LuaCallCSharp]
    [RequireComponent(typeof(VideoPlayer), typeof(RawImage))]
    public abstract class
        PMoviePlayer_Dll : UIBehaviour, ILuaEvent, IEventInvoker, IUIElement, IValueField<bool>, IValueField<string> {
        
        /// <summary>
        /// If left unset in the inspector, these fall back to GetComponent in Awake.
        /// </summary>
        [SerializeField] private VideoPlayer _videoPlayer;
        [SerializeField] private RawImage _rawImage;

        /// <summary>
        /// warning: 音频播放不了，功能暂时保留
        /// </summary>
        [BlackList] public AudioSource audioSource;

        [SerializeField] [Asset(typeof(VideoClip), "mp4")]
        private string _url=string.Empty;

        [BlackList]
        public string file {
            get { return this._url; }
            set { this._url = value; }
        }


        private SimpleEvent<string> _event = new SimpleEvent<string>();


        /// <summary>
        /// Mirrors _rawImage.enabled, so set_image_visible only touches the component when the
        /// value changes. Awake seeds it from the real state.
        /// </summary>
        private bool _visible;

        private void set_image_visible(bool value) {
            if (this._visible != value) {
                this._visible = value;
                this._rawImage.enabled = value;
            }
        }

        protected override void Awake() {
            base.Awake();
            if (!this._videoPlayer) {
                this._videoPlayer = this.GetComponent<VideoPlayer>();
            }

            if (!this._rawImage) {
                this._rawImage = this.GetComponent<RawImage>();
            }

            // Looping is off so that loopPointReached marks a single end, and playOnAwake is off
            // so that playback starts only through Play.
            this._videoPlayer.isLooping = false;
            this._videoPlayer.playOnAwake = false;
            this._visible = this._rawImage.enabled;

            this.set_image_visible(false);
        }

        /// <summary>
        /// The image stays hidden while preparing, and each wait polls once per frame. If
        /// preparation never finishes, the coroutine waits until it is stopped or the component is
        /// disabled.
        /// </summary>
        private IEnumerator play_url() {
            this.set_image_visible(false);

            this._videoPlayer.source = VideoSource.Url;

            // The stored path is resolved through Asset_Video.URL before it reaches the player.
            string url = Asset_Video.URL(this._url);
            this._videoPlayer.url = url;
            this._videoPlayer.Prepare();

            while (!this._videoPlayer.isPrepared) {
                yield return null;
            }

            this._videoPlayer.Play();

            while (!this._videoPlayer.texture) {
                yield return null;
            }

            this.set_image_visible(true);
        }

        protected void Update() {
            if (!this.isActiveAndEnabled || !this._videoPlayer ||
                !this._videoPlayer.isPlaying || !this._videoPlayer.texture) {
                return;
            }

            // Reassigned every frame while the player is playing.
            this._rawImage.texture = this._videoPlayer.texture;
        }

        private bool _playing;

        public void Play() {
            // Removing before adding leaves exactly one subscription, however many times Play is
            // called.
            this._videoPlayer.loopPointReached -= this.on_complete;
            this._videoPlayer.loopPointReached += this.on_complete;

            // Earlier play_url coroutines are not stopped here. The bool value field calls
            // StopAllCoroutines before calling Play.
            this.StartCoroutine(this.play_url());
        }

        private void on_complete(VideoPlayer player) {
            // Unsubscribes itself, so each Play yields at most one completion event.
            this._videoPlayer.loopPointReached -= this.on_complete;
            this.StartCoroutine(this.delay_invoke());
        }

        private IEnumerator delay_invoke() {
            // Half a second after the end, listeners get the object's name. Disabling the object
            // first cancels this through StopAllCoroutines.
            yield return new WaitForSeconds(0.5f);
            this._event.Invoke(this.name);
        }

        /// <summary>
        /// Unlike SetValue(false), this neither hides the image nor cancels running coroutines.
        /// </summary>
        public void Stop() {
            this._videoPlayer.loopPointReached -= this.on_complete;
            this._videoPlayer.Stop();
        }

        public void RemoveAllListeners() {
            this._event.RemoveAllListeners();
        }

        /// <summary>
        /// The Lua function is cast to an Action&lt;string&gt; before being added.
        /// </summary>
        public void AddListener(LuaFunction call) {
            this._event.AddListener(call.Cast<Action<string>>());
        }

        public void RemoveListener(LuaFunction call) {
            this._event.RemoveListener(call.Cast<Action<string>>());
        }

        protected override void OnDisable() {
            this._videoPlayer.loopPointReached -= this.on_complete;

            this.StopAllCoroutines();
            base.OnDisable();
        }

        void IValueField<bool>.SetValue(bool val) {
            this.StopAllCoroutines();
            if (val) {
                this.Play();
            }
            else {
                this._videoPlayer.loopPointReached -= this.on_complete;
                this._videoPlayer.Stop();
                this.set_image_visible(false);
            }

            // Records the last requested state, not the player's real state. It stays true after
            // the clip ends.
            this._playing = val;
        }

        bool IValueField<bool>.GetValue() {
            return this._playing;
        }

        void IValueField<string>.SetValue(string val) {
            this._url = val;
        }

        string IValueField<string>.GetValue() {
            return this._url;
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            this.RemoveAllListeners();
        }

        string IUIElement.name {
            get { return name; }
        }

        Transform IUIElement.transform {
            get { return transform; }
        }
    }
}
