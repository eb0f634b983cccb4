/*
 * Holds the scene's audio mixer as a static instance, routes the UI audio source to the mixer's
 * first group matching "UI", and sets the mixer's Music and Sound exposed parameters.
 */
using UnityEngine;
using UnityEngine.Audio;
using game.mediator;
using pure;

namespace dl.runtime
{
    public class SoloAudioMixer : MonoBehaviour
    {
        public AudioMixer mixer;

        public static SoloAudioMixer Instance { get; private set; }

        void Awake()
        {
            Instance = this;

            var uiAudioSource = CanvasManager.uiAudioSource;
            if (uiAudioSource)
            {
                uiAudioSource.outputAudioMixerGroup = mixer.FindMatchingGroups("UI")[0];
            }
        }
        void OnDestroy()
        {
            Instance = null;
        }

        public void SetMusicVolume(float value)
        {
            var v = Mathf.Clamp(value, 0.00001f, 1);
            // Maps 0..1 to decibels: 1 gives 20, 0.1 gives 0, and the clamp floor gives -80. The
            // int cast drops any fraction.
            var db = (int) (20 + 20 * Mathf.Log10(v));
            mixer.SetFloat("Music", db);
        }

        public void SetSoundEffectVolume(float value)
        {
            var v = Mathf.Clamp(value, 0.00001f, 1);
            var db = (int)(20 + 20 * Mathf.Log10(v));
            mixer.SetFloat("Sound", db);
        }
    }
}
