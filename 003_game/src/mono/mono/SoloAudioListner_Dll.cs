/*
 * Keeps one AudioListener active through SoloComponent, with ear as the target. LockSound pauses
 * audio before disabling every listener, and UnLockSound re-enables the newest listener before
 * unpausing.
 */
using UnityEngine;

namespace game.mono.mono
{
    [System.Obsolete]
    public abstract class SoloAudioListner_Dll : SoloComponent<AudioListener>
    {
        [SerializeField]
        public AudioListener ear;

        public static void LockSound()
        {
            AudioListener.pause = true;
            Lock();
        }

        public static void UnLockSound()
        {
            UnLock();
            AudioListener.pause = false;
        }

        protected override AudioListener target
        {
            get { return ear; }
        }
    }
}
