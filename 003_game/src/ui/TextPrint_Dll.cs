/*
 * Types text into a child PText_Dll one character per interval and plays the sound clip on each
 * step. When the last character appears, it raises its event with the object's name. Setting a
 * different text, or editing it in the inspector, restarts printing from an empty string.
 * Disabling stops printing where it is, and enabling does not resume it.
 */
using System.Collections;
using pure.ui;
using pure.utils.events;
using pure.utils.task;
using UnityEngine;
using XLua;

namespace game.ui
{
    [RequireComponent(typeof(AudioSource))]
    public abstract class TextPrint_Dll : MonoBehaviour, IUIElement, IValueField<string>, IUIComplete, IEventDispatcher<string>, IEventInvoker, ILuaEvent
    {
        [SerializeField] [Multiline]
        private string _text = string.Empty;

        public string text
        {
            get { return _text; }
            set
            {
                // Only a changed value restarts printing; assigning the same string leaves a
                // running print alone.
                if (_text != value)
                {
                    _text = value;
                    StartPrint();
                }
            }
        }

        public AudioClip sound;
        public float interval = 0.1f;

        [SerializeField] private PText_Dll _renderer;
        private AudioSource _audio;

        private SimpleEvent<string> _events = new SimpleEvent<string>();

        string IUIElement.name
        {
            get { return name; }
        }

        Transform IUIElement.transform
        {
            get { return transform; }
        }

        /// <summary>
        /// The renderer and audio source are looked up lazily. The clip is reassigned on every
        /// enable, so a changed sound takes effect.
        /// </summary>
        protected void OnEnable()
        {
            if (!_renderer)
                _renderer = GetComponentInChildren<PText_Dll>();

            if (!_audio)
                _audio = GetComponent<AudioSource>();

            if (_audio)
                _audio.clip = sound;
        }

        private void StartPrint()
        {
            if (isActiveAndEnabled)
            {
                // Stopping all coroutines first means at most one print runs at a time.
                StopAllCoroutines();
                StartCoroutine(DoPrint());
            }
        }
        
        private IEnumerator DoPrint()
        {
            if (!_renderer)
                yield break;
            int index = 0;
            _renderer.text = string.Empty;
            // For example, "abc" with a 0.1 s interval shows "a", "ab" and "abc" at 0.1, 0.2 and
            // 0.3 s, then fires the event. Empty text fires the event at once, inside
            // StartCoroutine.
            while (index < _text.Length)
            {
                yield return Yielders.GetWaitForSeconds(interval);
                _renderer.text = _text.Substring(0, index + 1);
                if (_audio)
                {
                    _audio.Play();
                }

                index++;
            }
            _events.Invoke(name);
        }

        public void SetValue(string val)
        {
            text = val;
        }

        public string GetValue()
        {
            return text;
        }

        protected void OnValidate()
        {
            StartPrint();
        }

        protected void OnDisable()
        {
            StopAllCoroutines();
        }

        public void RemoveAllListeners()
        {
            _events.RemoveAllListeners();
        }

        public void AddListener(LuaFunction call)
        {
            _events.AddListener(call.Cast<System.Action<string>>());
        }

        public void RemoveListener(LuaFunction call)
        {
            _events.RemoveListener(call.Cast<System.Action<string>>());
        }

        public void AddListener(System.Action<string> action)
        {
            _events.AddListener(action);
        }

        public void RemoveListener(System.Action<string> action)
        {
            _events.RemoveListener(action);
        }

        protected void OnDestroy()
        {
            RemoveAllListeners();
        }
    }
}
