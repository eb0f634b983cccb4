/*
 * Plays one clip from a serialized list on request, for a UI element that exposes a setter for an
 * integer value. It uses the AudioSource found on the same object when enabling, and otherwise the
 * canvas manager's shared UI audio source. Setting the value plays that clip index, and reading
 * the value always returns -1.
 */
using pure.ui;
using pure.utils.debug;
using UnityEngine;

namespace game.ui
{
    public abstract class AudioIndexer_Dll: MonoBehaviour,IUIElement,IValueField<int>
    {
   

        [SerializeField]
        private AudioClip[] _clips = new AudioClip[0];
        private AudioSource _source;

        /// <summary>
        /// The lookup runs only while no source is cached, so a source found once is kept across
        /// later enables.
        /// </summary>
        protected void OnEnable()
        {
            if(!_source)
                _source = GetComponent<AudioSource>();
        }

        public void Play(int idx)
        {
            // An index outside 0..Length-1 is logged and ignored. With three clips, index 3 logs
            // an error and plays nothing.
            if (_clips == null || idx < 0 || idx >= _clips.Length)
            {
                GlobalLogger.Error($"{name} name {idx} is out of range");
                return;
            }

            var source = _source? _source:mediator.CanvasManager.uiAudioSource;
            if (source)
            {
                source.clip = _clips[idx];
                source.Play();
            }
        }


        void IValueField<int>.SetValue(int val)
        {
            Play(val);
        }

        int IValueField<int>.GetValue()
        {
            return -1;
        }

        string IUIElement.name => name;
        Transform IUIElement.transform => transform;
    }
}
