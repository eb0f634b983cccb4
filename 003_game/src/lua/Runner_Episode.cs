/*
 * Plays a cutscene prefab on the top UI layer and holds an episode-mode input lock while it runs.
 * The constructor takes the lock at once when the episode is precast. Start then runs a coroutine
 * that loads the prefab, plays its animation and waits for it to finish. The coroutine ends early
 * on a quit-button click or a scene clear. The lock is released once the configured duration has
 * passed or the playback ends, whichever comes first, and the instance is destroyed at the end.
 */
using game.mediator;
using game.scene;
using game.ui;
using pure.assetdb;
using pure.utils.animation;
using pure.utils.memory;
using pure.utils.task;
using System.Collections;
using UnityEngine;

namespace game.lua
{
    class Runner_Episode : IControlBlocker
    {
        private readonly string _file;
        /// <summary>
        /// Set by the quit button or a scene clear; the playback loop checks it each frame.
        /// </summary>
        private bool _stopped;
        private IEpisode _source;
        /// <summary>
        /// Guards remove_locker, so the timed release and the final release call RemoveLocker at
        /// most once.
        /// </summary>
        private bool _removed;

        internal Runner_Episode(IEpisode src)
        {
            _source = src;
            _file = _source.prefab;
            if (src.precast)
            {
                SceneManager.AddLocker(this);
            }
        }
        void on_scene_clear()
        {
            _stopped = true;
        }
        internal void Start()
        {
            CoroutineTask.StartCoroutine(process(), LifeMode.SceneLife);
        }

        IEnumerator process()
        {
            string path = null;
            // If the address cannot be resolved, the lock is dropped and the coroutine ends before
            // subscribing to scene clears.
            if (!AssetUtils.AddressToPath<GameObject>(_file, out path))
            {
                SceneManager.RemoveLocker(this);
                pure.utils.debug.GlobalLogger.Error($"{_file} lost");
                yield break;
            }
            game.manager.EntityManager.ClearCallback += on_scene_clear;

            var asset = AssetUtils.Load<GameObject>(path);
            while (!asset.isDone)
            {
                yield return null;
            }

            var go = Object.Instantiate(asset.asset);
            var layer = get_layer();
            // Passing false keeps the prefab's local layout rather than its world position under
            // the layer.
            go.transform.SetParent(layer.transform, false);

            var an = go.GetComponentInChildren<Animation>();
            var btn = go.GetComponentInChildren<QuitButton_Dll>();
            if (btn)
            {
                btn.onClick.AddListener(on_click);
            }
            var dt = _source.duration;
            // Unscaled time keeps the lock duration in real seconds even while a time-scale effect
            // is active.
            var due = Time.unscaledTime + dt;
            GameObjectUtils.SetActive(go, true);
            var e = wait_animation(an);
            while (e.MoveNext())
            {
                if (_stopped)
                    break;
                // After the duration the input lock is released, but the animation keeps playing
                // until it finishes or is stopped.
                if (Time.unscaledTime > due)
                {
                    remove_locker();
                }
                yield return null;
            }

            // Unsubscribes before destroying the object, so a later scene clear does not touch a
            // finished runner.
            game.manager.EntityManager.ClearCallback -= on_scene_clear;
            remove_locker();
            Object.DestroyImmediate(go);
        }
        void remove_locker()
        {
            if (_removed)
                return;
            _removed = true;
            SceneManager.RemoveLocker(this);
        }
        static IEnumerator wait_process(float duration)
        {
            var start = Time.unscaledTime;
            while (Time.unscaledTime - start < duration)
            {
                yield return null;
            }
        }
        static IEnumerator wait_animation(Animation a)
        {
            // With no Animation component in the prefab, the playback waits a fixed 5 real
            // seconds.
            var e = a ? a.PlayProcess(PlayMode.StopAll) : wait_process(5f);
            while (e.MoveNext())
            {
                yield return null;
            }
        }

        private void on_click()
        {
            // Notifies the source so it can finish its own quick-complete handling as well as
            // ending playback.
            _stopped = true;
            if (_source != null)
                _source.onQuickComplete();
        }
        static Layer get_layer() => CanvasManager.uiGroup.GetLayerByName("Top");
        public SceneSpecialMode sceneMode => SceneSpecialMode.Episode;
    }
}
