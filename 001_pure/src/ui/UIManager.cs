/*
 * Plays an audio source only when it and its clip both exist.
 */
using UnityEngine;

namespace pure.ui
{
    public static class UIManager
    {
        public static void PlaySound(AudioSource sound)
        {
            if (sound && sound.clip)
                sound.Play();
        }
    }
}
