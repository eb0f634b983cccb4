/*
 * Plays a frame-by-frame sprite animation on the Image on the same object. A coroutine picks each
 * frame from the elapsed time, not from a count of ticks. The asset supplies the frames and the
 * frame rate. update_asset caches the frame interval and the frame count, set_index writes one
 * frame's sprite to the Image, and the coroutine raises Loop and Complete events to listeners.
 * Play needs the component active, the game in play mode and an asset set. Stop, OnDisable and
 * OnDestroy all reset playback state through do_disable, and Stop also deactivates the game
 * object.
 */
using System;
using System.Collections;
using pure.utils.events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using pure.utils.memory;
using XLua;

namespace pure.ui
{
    [LuaCallCSharp]
    [RequireComponent(typeof(Graphic))]
    public abstract class
        PMovieClip_Dll : UIBehaviour, pure.utils.events.IEventDispatcher<MovieEvent>, IEventInvoker, IValueField<int>, IUIEffect {
        [SerializeField] private SpriteCollection_Dll _asset;

        /// <summary>
        /// Recomputes the interval and frame count, then sets the frame index to zero. It neither
        /// changes the shown sprite nor restarts playback.
        /// </summary>
        public SpriteCollection_Dll asset {
            get { return this._asset; }
            set {
                if (this._asset != value) {
                    this._asset = value;
                    this.update_asset();
                    this._frameIndex = 0;
                }
            }
        }

        private Graphic _graphic;
        [SerializeField] private int _frameIndex;

        /// <summary>
        /// Shows the new frame at once. An out-of-range value is stored, but set_index ignores it,
        /// so the Image keeps its old sprite. While the coroutine runs, it overwrites this value on
        /// the next frame change.
        /// </summary>
        public int frameIndex {
            get { return this._frameIndex; }
            set {
                if (this._frameIndex != value) {
                    this._frameIndex = value;
                    this.set_index(this._frameIndex);
                }
            }
        }

        public bool playing { get; private set; }

        public bool autoPlay;


        protected override void OnEnable() {
            if (this._graphic == null) {
                this._graphic = GetComponent<Graphic>();
            }


            // Recomputed on every enable so that the cached interval and frame count match the
            // current asset.
            this.update_asset();
            if (!this._asset) {
                return;
            }

            if (this.autoPlay) {
                this.Play();
            }
            else {
                // _currFrame was cleared by do_disable when the component was disabled, so frame 0
                // is written to the Image again.
                this.set_index(0);
                this._frameIndex = 0;
            }
        }


        /// <summary>
        /// -1 loops forever. Otherwise the coroutine ends once the elapsed time covers this many
        /// full cycles. With 0, it completes inside the Play call without waiting a frame.
        /// </summary>
        public int maxLoops = -1;
        /// <summary>
        /// When a finite playback ends, true deactivates the object through Stop, and false only
        /// resets the playback state.
        /// </summary>
        public bool autoHide = true;

        private void update_asset() {
            if (this._asset) {
                // The frame rate is clamped to at least 3, so the interval is at most 1/3 s. For
                // example, a frameRate of 12 gives 0.083 s, and 0 gives 0.333 s.
                this._interval = 1f / Math.Max(3, this.asset.frameRate);
                this._totalFrame = this.asset.sprites.Length;
            }
            else {
                this._interval = 1;
                this._totalFrame = 0;
            }
        }

        private float _interval = 1f;

        private int _count;
        private int _totalFrame;

        [NonSerialized] private Coroutine _runner;
        /// <summary>
        /// The last frame written to the Image, which lets set_index skip reassigning the same
        /// frame.
        /// </summary>
        private SpriteInfo _currFrame;

        private void set_index(int val) {
            if (!this.asset) {
                return;
            }

            var arr = this.asset.sprites;
            if (val < 0 || val >= arr.Length) {
                return;
            }

            SpriteInfo item = arr[val];
            if (item == this._currFrame) {
                return;
            }

            this._currFrame = item;

            // Only an Image displays frames. Any other Graphic type keeps its index while its look
            // stays unchanged.
            Image img = this._graphic as Image;

            if (img != null) {
                img.sprite = this._currFrame.sprite;
            }
        }

        private pure.utils.events.SimpleEvent<MovieEvent> _events = new SimpleEvent<MovieEvent>();

        public void Play() {
            if (!this.IsActive() || !Application.isPlaying || !this.asset) {
                return;
            }

            this.playing = true;
            this._count = 0;

            // Restarting stops the old coroutine so that only one drives frames. _count was reset
            // above, so the first Loop event fires after one full cycle.
            if (this._runner != null) {
                this.StopCoroutine(this._runner);
            }

            this.set_index(0);
            this._runner = this.StartCoroutine(this.on_enter_frame());
        }

        /// <summary>
        /// Frames come from Time.time since start, so slow rendering skips frames instead of
        /// slowing the clip. Example with interval 0.1 and 10 frames: at t = 1.25, loops =
        /// (int)(1.25 / 1.0) = 1 and i = (int)12.5 % 10 = 2.
        /// </summary>
        private IEnumerator on_enter_frame() {
            float startTime = Time.time;
            this._frameIndex = 0;

            if (!this.asset) {
                yield break;
            }

            int loops = 0;
            while (this.maxLoops == -1 || loops < this.maxLoops) {
                yield return null;
                float t = Time.time - startTime;
                loops = (int) (t / (this._interval * this._totalFrame));
                var i = this._totalFrame == 0 ? 0 : (int) (t / this._interval) % this._totalFrame;

                if (i != this._frameIndex) {
                    this._frameIndex = i;
                    this.set_index(this._frameIndex);
                }

                // Also fires on the last pass when loops reaches maxLoops, just before Complete.
                if (loops != this._count) {
                    this._count = loops;
                    this._events.Invoke(MovieEvent.Loop);
                }
            }

            // Ends on the last frame wherever the elapsed time landed.
            this.set_index(this._totalFrame - 1);
            this._events.Invoke(MovieEvent.Complete);

            // Cleared before Stop or do_disable, so they do not stop the coroutine that is running
            // this code.
            this._runner = null;
            if (this.autoHide) {
                this.Stop();
            }
            else {
                this.do_disable();
            }
        }

        /// <summary>
        /// Resets flags and counters without touching the Image. Clearing _currFrame makes the next
        /// set_index reapply its sprite.
        /// </summary>
        private void do_disable() {
            this.playing = false;

            if (this._runner != null) {
                this.StopCoroutine(this._runner);
            }

            this._runner = null;
            this._count = 0;
            this._frameIndex = 0;
            this._currFrame = null;
        }


        public void Stop() {
            this.do_disable();
            GameObjectUtils.SetActive(this.gameObject, false);
        }


        public void AddListener(Action<MovieEvent> action) {
            this._events.AddListener(action);
        }

        public void RemoveListener(Action<MovieEvent> action) {
            this._events.RemoveListener(action);
        }

        public void RemoveAllListeners() {
            this._events.RemoveAllListeners();
        }

        /// <summary>
        /// Clears the playing state and the runner when the component is disabled.
        /// </summary>
        protected override void OnDisable() {
            this.do_disable();
            
            base.OnDisable();
        }

        protected override void OnDestroy() {
            this.do_disable();
            
            this.RemoveAllListeners();
            base.OnDestroy();
        }

        /// <summary>
        /// Goes through the frameIndex property, so the frame is shown right away.
        /// </summary>
        void IValueField<int>.SetValue(int val) {
            this.frameIndex = val;
        }

        int IValueField<int>.GetValue() {
            return this._frameIndex;
        }
    }
}
