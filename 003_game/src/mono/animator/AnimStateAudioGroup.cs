/*
 * Plays sounds driven by animator states. AnimAudioPlayer finds or creates an AudioSource, loads
 * the clip through an enumerator stepped each tick by the scene ticker, and plays it after a
 * delay. When StopAtEnd is set, Exit stops or destroys the source. AnimStateAudioGroup_Dll picks a
 * weighted clip on state enter and keeps one player, replacing it only once that player reports
 * done.
 */
using System.Collections.Generic;
using game.asset;
using game.manager;
using pure.assetdb;
using pure.refactor;
using pure.ticker;
using pure.utils.animation;
using pure.utils.debug;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;

namespace game.mono.animator
{
    /// <summary>
    /// One weighted entry in the group list; possible is added into a running sum in select_asset,
    /// not normalized.
    /// </summary>
    [System.Serializable]
    public class AudioRefUnit
    {
        public AssetPtr asset = new AssetPtr();
        public float possible = 1;
    }

    /// <summary>
    /// Handles one playback: Enter schedules it on the ticker, Tick steps the play enumerator until
    /// it ends, and Exit may end it early. Owners read isDone before replacing it.
    /// </summary>
    internal class AnimAudioPlayer : ITicker
    {
        public readonly AssetPtr asset;
        /// <summary>
        /// Name given to child objects that hold per-play sources; named lookups skip objects with
        /// this name.
        /// </summary>
        private const string TEMP_SOURCE = "__TEMP_AUDIO_SOURCE__";
        private readonly string _source;
        private readonly PlayMaskMode _mask;
        private readonly float _delay;
        private readonly Animator _animator;
        private AudioSource _src;
        private AudioClip _clip;
        private System.Collections.IEnumerator _process;
        private static TickerHeap ticker => GameTicker.mainThreadSceneLife;
        private bool newSource => (_mask & PlayMaskMode.NewSource) != 0;
        public bool isDone { get; private set; }
        public AnimAudioPlayer(Animator anim, string src, AssetPtr asset, PlayMaskMode mask, float delay)
        {
            _animator = anim;
            _source = src;
            this.asset = asset;
            _mask = mask;
            _delay = delay;
        }
        internal void Enter()
        {
            // If no source is found nothing is scheduled and isDone stays false.
            _src = find_source();
            if (!_src)
                return;
            _process = play();
            ticker.Add(this);
        }

        void ITicker.Tick(double now)
        {
            // A finished enumerator is dropped and the player unregisters itself; a null _process,
            // which Exit also sets, unregisters it too.
            if (_process != null && !_process.MoveNext())
            {
                _process = null;
            }
            if (_process == null)
            {
                ticker.Remove(this);
            }
        }

        private System.Collections.IEnumerator play()
        {
            var it = load();
            while (it.MoveNext()) yield return null;
            // On a failed or empty load a per-play source is destroyed; a shared source is left as
            // it is and isDone stays false.
            if (!_clip)
            {
                if (newSource)
                {
                    isDone = true;
                    GameObject.DestroyImmediate(_src);
                }
                yield break;
            }
            _src.clip = _clip;
            _src.loop = (_mask & PlayMaskMode.Loop) != 0;
            _src.PlayDelayed(_delay);
            // A shared source counts as done as soon as playback is scheduled; only a per-play
            // source is watched until its clip ends.
            if (!newSource)
            {
                isDone = true;
                yield break;
            }
            // Uses unscaled time, so the time scale does not change the wait; a 2 s clip with a
            // 0.5 s delay started at 10 s is cleaned up after 12.5 s.
            var due = Time.unscaledTime + _clip.length + _delay;
            while (true)
            {
                if (!_src)
                    break;
                if (Time.unscaledTime > due)
                    break;
                
                yield return null;
            }
            GameObject.DestroyImmediate(_src);
            ticker.Remove(this);
            isDone = true;
        }

        private System.Collections.IEnumerator load()
        {
            var file = (string)asset;
            if (string.IsNullOrEmpty(file))
            {
                GlobalLogger.Error($"{_animator} sound is empty");
                yield break;
            }
            var loader = AssetUtils.Load<AudioClip>(file);
            while (!loader.isDone) yield return null;
            _clip = loader.asset;
        }

        internal void Exit()
        {
            // Without StopAtEnd the sound keeps playing past the state exit, and the player keeps
            // ticking until it is done.
            if ((_mask & PlayMaskMode.StopAtEnd) == 0)
                return;
            isDone = true;
            _process = null;
            ticker.Remove(this);
            if (_src)
            {
                if (newSource)
                {
                    Object.Destroy(_src, delay: .05f);
                }
                else if (_src.clip == _clip)
                {
                    // Reached only when the shared source still holds this player's clip, so a
                    // clip assigned by another player is not cut off.
                    _src.Stop();
                    _src.clip = null;
                }
            }
            _src = null;
        }

        private AudioSource find_source()
        {
            var animGo = _animator.gameObject;
            // Per-play mode adds a fresh AudioSource under a shared child named TEMP_SOURCE. When
            // the animator object has its own AudioSource, CopyTo is called from that source onto
            // the new one.
            if (newSource)
            {
                var p = animGo.transform.Find(TEMP_SOURCE);
                if (!p)
                {
                    var go = new GameObject(TEMP_SOURCE);
                    p = go.transform;
                    p.SetParent(animGo.transform);
                    p.localPosition = Vector3.zero;
                    p.localRotation = Quaternion.identity;
                    p.localScale = Vector3.zero;
                }
                var tp = p.gameObject.AddComponent<AudioSource>();
                var src = animGo.GetComponent<AudioSource>();
                if (src)
                {
                    src.CopyTo(tp);
                }
                return tp;
            }
            // With no source name the animator object's own AudioSource is used, which may be
            // null.
            if (string.IsNullOrEmpty(_source))
            {
                return animGo.GetComponent<AudioSource>();
            }
            using (var sourceScope = new RecycleListVO<AudioSource>())
            {
                var sources = sourceScope.list;
                // Searches the animator object and its children for the first source whose name
                // matches, skipping temp sources; the result is null if none matches.
                animGo.GetComponentsInChildren(sources);
                AudioSource target = null;
                for (var i = 0; i < sources.Count; i++)
                {
                    var su = sources[i];
                    if (su.name == TEMP_SOURCE)
                        continue;
                    if (string.IsNullOrEmpty(_source) || su.name == _source)
                    {
                        target = su;
                        break;
                    }
                }

                return target;
            }
        }
    }
    
    public abstract class AnimStateAudioGroup_Dll : StateMachineBehaviour
    {
        public string sourceName;
        public AudioRefUnit[] audioRef;
        public Vector2 delay;
        public PlayMaskMode mask;
        private AnimAudioPlayer _player;

        /// <summary>
        /// Rolls one Random.value and walks the cumulative weights. With weights 0.2 and 0.5, a
        /// roll of 0.1 picks the first, 0.6 picks the second, and 0.8 picks nothing, giving null.
        /// </summary>
        private AssetPtr select_asset()
        {
            var random = Random.value;
            var sum = 0f;
            for (var i = 0; i < audioRef.Length; i++)
            {
                var o = audioRef[i];
                sum += o.possible;
                if (random < sum)
                {
                    return o.asset;
                }
            }
            return null;
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // An unfinished previous player blocks a new one, so re-entering the state does not
            // restart a running sound.
            if (_player != null)
            {
                if (!_player.isDone)
                    return;
                _player.Exit();
            }
            if (_player != null && !_player.isDone)
                return;
            if (_player != null)
            {
                _player.Exit();
                _player = null;
            }
            var asset = this.select_asset();
            if (asset == null)
                return;
            
            _player = new AnimAudioPlayer(animator, sourceName, asset, mask, Mathf.Lerp(delay.x, delay.y, Random.value));
            _player.Enter();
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
