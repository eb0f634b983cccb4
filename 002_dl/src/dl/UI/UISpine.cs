/*
 * Plays a Spine prefab inside a hidden child container and reports "Start" and "End" to C# or Lua
 * listeners. Play returns any previous instance to the pool and starts a coroutine. That coroutine
 * takes a fresh instance from the pool, hooks the completion handler and starts animName on track
 * 0. Looping runs with a positive duration are stopped by a timer, and other runs are finished by
 * the completion handler. OnDisable and disableOnComplete hand the instance back to
 * GameObjectPool.
 */
using pure.ui;
using pure.utils.events;
using Spine.Unity;
using pure.utils;
using UnityEngine.Serialization;
using UnityEngine;
using Spine;
using XLua;
using System.Collections;
using pure.utils.memory;
using AnimationState = Spine.AnimationState;
using game.ui;

namespace dl.UI
{
    /// <summary>
    /// Awake and OnEnable also run in edit mode, which is why the container is created with flags
    /// that keep it out of saved scenes and builds.
    /// </summary>
    [ExecuteAlways]
    public class UISpine : MonoBehaviour, IUIElement, IValueField<string>, IValueField<bool>, IValueField<float>,
        ILuaEvent, IEventInvoker
    {
        public GameObject prefab;

        [FormerlySerializedAs("loop")]
        public bool isLoop;

        public float duration;
        public bool playOnAwake = false;
        public bool disableOnComplete = false;
        [SerializeField] private RectTransform _container;
        private GameObject _fx;

        public string animName;

        private SkeletonGraphic _sg;
        private SimpleEvent<string> _events = new SimpleEvent<string>();
        /// <summary>
        /// Counts completion callbacks; it is only incremented here.
        /// </summary>
        int cnt = 0;

        void Awake()
        {
            // Creates the container only if none is assigned, so a serialized one is reused.
            init_effect_container();      
        }

        private void OnEnable()
        {
            if (!playOnAwake)
                return;
            Play();
        }

        private void init_effect_container()
        {
            if (_container)
                return;
            _container = UIUtiltiy.GetUIContainer(HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild);
            _container.SetParent(transform, false);
            // Sibling index 0 puts the container first among the children, so UGUI draws the Spine
            // output behind the other children.
            _container.SetSiblingIndex(0);
        }

        public void Play()
        {
            Play(null);
        }

        public void Play(object pos)
        {
            // Does nothing while inactive or without a prefab.
            if (!isActiveAndEnabled || !prefab)
                return;
            // A SelectableItemBase or Component argument moves this object to that target's world
            // position before playing; null or any other value keeps the current position.
            if (pos is SelectableItemBase)
                transform.position = ((SelectableItemBase) pos).GetTransform().position;
            else if (pos is Component)
                transform.position = ((Component) pos).transform.position;
            // Stops the timer from a previous looping run so it cannot freeze or recycle the new
            // instance.
            StopAllCoroutines();
            if (_fx)
            {
                GameObjectPool.Back(_fx);
                _fx = null;
            }
            StartCoroutine(play_spine());
        }

        void animationCompelete(TrackEntry track)
        {
                cnt++;
                // "End" fires on every completion callback, which for a looping animation can mean
                // once per cycle.
                _events.Invoke("End");
                if (!isLoop)
                {
                    // A non-looping run mixes out to an empty animation over the track's mix
                    // duration and detaches the handler, so this runs once per Play.
                    _sg.AnimationState.SetEmptyAnimation(track.TrackIndex, track.MixDuration);
                    _sg.AnimationState.Complete -= animationCompelete;
                    if (disableOnComplete)
                    {
                        GameObjectPool.Back(_fx);
                        _fx = null;
                        // Deactivating the GameObject runs OnDisable, which stops coroutines and
                        // clears _sg.
                        GameObjectUtils.SetActive(gameObject, false);
                    }
                }
         }

        private IEnumerator play_spine()
        {
            // Each run takes a pooled instance that lives with the scene, and the instance is
            // parented to the container at local zero.
            _fx = GameObjectPool.Get(prefab, LifeMode.SceneLife);

            //将特效Copy到容器
            _fx.transform.SetParent(_container, false);
            _fx.transform.localPosition = Vector3.zero;
            _sg = _fx.GetComponent<SkeletonGraphic>();
            // Without a SkeletonGraphic the run stops here, and the instance stays held until the
            // next Play or OnDisable returns it.
            if (!_sg)
            {
                yield break;
            }
            _fx.SetActive(true);
            // Removing the handler before adding it keeps a reused instance from carrying two
            // subscriptions.
            _sg.AnimationState.Complete -= animationCompelete;
            _sg.AnimationState.Complete += animationCompelete;
            _events.Invoke("Start");
            
            _sg.AnimationState.SetAnimation(0, animName, isLoop);

            // Only looping runs with a positive duration are timed; the others end through
            // animationCompelete.
            if (isLoop && duration > 0)
            {
                // Unscaled time keeps the timer running when Time.timeScale is 0. With duration 2,
                // the loop is halted after about two real seconds.
                var start = Time.unscaledTime;
                while (Time.unscaledTime - start <= duration)
                {
                    yield return null;
                }
                //手动清除播放。类似点击一下后效果结束。
                _sg.AnimationState.Complete -= animationCompelete;
                // The Spine playback is frozen by setting the skeleton's timeScale to 0 rather
                // than clearing the track, and no "End" event fires for this stop.
                _sg.timeScale = 0;
                if (disableOnComplete)
                {
                    GameObjectPool.Back(_fx);
                    _fx = null;
                    GameObjectUtils.SetActive(gameObject, false);
                }
            }
        }

        /// <summary>
        /// Disabling always returns the instance to the pool and cancels any timer, so a later
        /// enable with playOnAwake starts from a fresh instance.
        /// </summary>
        protected void OnDisable()
        {
            if (_fx)
            {
                GameObjectPool.Back(_fx);
                _fx = null;
            }
            _sg = null;
            StopAllCoroutines();
        }

        /// <summary>
        /// The setters only store values, and they take effect on the next Play.
        /// </summary>
        public void SetValue(string val)
        {
            animName = val;
        }

        public string GetValue()
        {
            return animName;
        }

        public void SetValue(bool val)
        {
            isLoop = val;
        }

        bool IValueField<bool>.GetValue()
        {
            return isLoop;
        }

        public void SetValue(float val)
        {
            duration = val;
        }

        float IValueField<float>.GetValue()
        {
            return duration;
        }

        #region ILuaEvent 事件注册相关接口
        /// <summary>
        /// 清除所有监听
        /// </summary>
        public void RemoveAllListeners()
        {
            _events.RemoveAllListeners();
        }

        /// <summary>
        /// 添加监听
        /// </summary>
        /// <param name="call"></param>
        public void AddListener(LuaFunction call)
        {
            _events.AddListener(call.Cast<System.Action<string>>());
        }

        /// <summary>
        /// 移除监听
        /// </summary>
        /// <param name="call"></param>
        public void RemoveListener(LuaFunction call)
        {
            _events.RemoveListener(call.Cast<System.Action<string>>());
        }

        void OnDestroy()
        {
            RemoveAllListeners();
        }
        #endregion

        string IUIElement.name => base.name;
        Transform IUIElement.transform => base.transform;
    }
}
