/*
 * Plays one audio asset on state enter with probability possible, through an AnimAudioPlayer whose
 * delay is random between delay.x and delay.y, and ends it on state exit.
 */
using game.asset;
using pure.assetdb;
using pure.utils.animation;
using pure.refactor;
using UnityEngine;

namespace game.mono.animator
{
    public abstract class AnimStateAudio_Dll : StateMachineBehaviour
    {
        public string sourceName;
        public AssetPtr audioRef = new AssetPtr();
        public float possible = 1;
        public Vector2 delay;
        public PlayMaskMode mask;
        private AnimAudioPlayer _player;

        public override void OnStateEnter(Animator a, AnimatorStateInfo info, int layer)
        {
            if (_player != null)
            {
                // Re-entering while the same asset is still playing keeps that player; any other
                // player is ended and replaced.
                if (_player.asset == audioRef && !_player.isDone)
                    return;
            }
            if (_player != null)
            {
                _player.Exit();
            }
            _player = null;
            // With possible set to 0.3, the sound plays on about 30% of enters.
            if (Random.value < possible)
            {
                _player =
                    new AnimAudioPlayer(a, sourceName, audioRef, mask, Mathf.Lerp(delay.x, delay.y, Random.value));
                _player.Enter();
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (_player != null)
            {
                _player.Exit();
                _player = null;
            }
        }
    }
}
