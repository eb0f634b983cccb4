/*
 * Plays a voice clip picked by a language lookup key on the attached AudioSource. Setting the key,
 * or enabling the component, first cancels any running load and silences the audio. It then starts
 * a coroutine that resolves the key to an asset path, waits for the asynchronous clip load and
 * plays the clip. Disable and destroy cancel the load and stop playback, so a clip never starts on
 * an inactive component.
 */
using System.Collections;
using pure.assetdb;
using pure.lang;
using pure.refactor;
using pure.utils.debug;
using UnityEngine;
using UnityEngine.EventSystems;

namespace pure.ui
{
    [RequireComponent(typeof(AudioSource))]
    public abstract class PVocalSource_Dll : UIBehaviour, IUIElement, IValueField<string>
    {
        [SerializeField, Asset("mp3")] private string _source;

        public string source
        {
            get { return _source; }
            set
            {
                // Reloads only when the key actually changes, so assigning the same key again does
                // not restart playback.
                if (_source != value)
                {
                    _source = value;
                    load();
                }
            }
        }

        Coroutine _process;

        [SerializeField] private AudioSource _audio;

        protected override void OnEnable()
        {
            base.OnEnable();
            load();
        }

        /// <summary>
        /// Cancelling and silencing come first, so a key change never lets the old clip keep
        /// playing. While inactive nothing is started, and OnEnable reloads later. An empty key
        /// just leaves the audio silent.
        /// </summary>
        private void load()
        {
            clear_process();
            stop_audio();
            if (!isActiveAndEnabled)
                return;
            if (!string.IsNullOrEmpty(_source))
                _process = StartCoroutine(load_process());
        }

        IEnumerator load_process()
        {
            if (!_audio)
            {
                GlobalLogger.Error($"{name} has no AudioListener");
                yield break;
            }

            string url;
            if (!XLang.FindAudio(_source, out url))
            {
                stop_audio();
                _process = null;
                yield break;
            }

            var loader = AssetUtils.Load<AudioClip>(url, AssetLife.SceneLife);
            while (!loader.isDone)
                yield return null;
            // The component may have been disabled during the wait; in that case the loaded clip
            // is dropped instead of played.
            if (!IsActive())
                yield break;
            var clip = loader.asset;
            if (clip)
            {
                _audio.clip = clip;
                _audio.Play();
            }
            else
            {
                _audio.clip = null;
                _audio.Stop();
                GlobalLogger.Error($"{name} play {_source} failed");
            }
        }

        void clear_process()
        {
            if (_process != null)
                StopCoroutine(_process);
            _process = null;
        }

        void stop_audio()
        {
            if (_audio)
            {
                _audio.Stop();
                _audio.clip = null;
            }
        }

        protected override void OnDisable()
        {
            clear_process();
            stop_audio();
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            clear_process();
            stop_audio();
            base.OnDestroy();
        }

        /// <summary>
        /// Routes through the source property, so generic value binding gets the same change check
        /// and reload.
        /// </summary>
        void IValueField<string>.SetValue(string val)
        {
            source = val;
        }

        string IValueField<string>.GetValue()
        {
            return _source;
        }

        string IUIElement.name => base.name;

        Transform IUIElement.transform => base.transform;
    }
} 
