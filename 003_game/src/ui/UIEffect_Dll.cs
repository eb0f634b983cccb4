/*
 * Spawns a pooled effect prefab under a hidden container on a UI element and returns it to the
 * pool after duration unscaled seconds. Awake creates the container once as the first child, and
 * OnEnable can start a play automatically. Each Play ends any earlier instance and restarts the
 * coroutine, and disabling returns the instance and stops the coroutine.
 */
using UnityEngine;
using pure.refactor;
using pure.ticker;
using pure.ui;
using pure.utils.memory;
using pure.utils.mathTools;
using UnityEngine.EventSystems;

namespace game.ui
{
    [ExecuteInEditMode]
    abstract public class UIEffect_Dll : UIBehaviour, IUIElement, IUIEffect
    {
        public GameObject  prefab         ;
        public bool        playOnAwake    ;
        /// <summary>
        /// Seconds in unscaled time; zero or less keeps the effect alive until the next Play or
        /// until disable.
        /// </summary>
        public float       duration = 1   ;
        public bool        disableOnComplete = false;
        private GameObject _fx                     ;
        [SerializeField] private RectTransform      _container        ;

        protected override void Awake()
        {
            init_effect_container();
            playing = false;
        }

        private void init_effect_container()
        {
            if (!_container) {
                // Created hidden in the hierarchy and made the first sibling, so it draws behind
                // the element's other children.
                _container = UIUtiltiy.GetUIContainer(HideFlags.HideInHierarchy);
                _container.SetParent(transform, false);
                _container.SetSiblingIndex(0);
            }
        }

        protected override void OnEnable()
        {
            playing = false;
            if (playOnAwake) {
                Play();
            }
        }

        public void Play()
        {
            Play(null);
        }
        
        public bool playing { get; private set; }
        
        /// <summary>
        /// pos may be a SelectableItemBase or any Component, and the effect moves to its position;
        /// any other value, including null, keeps the current position.
        /// </summary>
        public void Play(object pos)
        {
            // Nothing plays while the behaviour is inactive or disabled, because the coroutine
            // could not run.
            if (!isActiveAndEnabled) {
                return;
            }

            if (!prefab) {
                return;
            }

            if (pos is SelectableItemBase) {
                transform.position = (pos as SelectableItemBase).GetTransform().position;
            } else if (pos is Component) {
                transform.position = (pos as Component).transform.position;
            }

            // A play still running is ended first, so its instance goes back to the pool.
            if (_fx) {
                GameObjectPool.Back(_fx);
                _fx = null;
            }
            StopAllCoroutines();

            playing = true;
            StartCoroutine(play_fx());
        }

        private System.Collections.IEnumerator play_fx()
        {
            _fx = GameObjectPool.Get(prefab);
            _fx.transform.SetParent(_container, false);
            _fx.transform.localPosition = Vector3.zero;
            _fx.SetActive(true);

            var start = Time.unscaledTime;
            while (true) {
                if (duration > 0 && Time.unscaledTime - start > duration) {
                    break;
                }
                yield return null;
            }
            
            GameObjectPool.Back(_fx);
            _fx = null;
            playing = false;

            // With disableOnComplete set, the element's GameObject deactivates itself, which also
            // runs OnDisable.
            if (disableOnComplete) {
                GameObjectUtils.SetActive(gameObject, false);
            }
        }

        /// <summary>
        /// Returns a still-running instance and stops the coroutine, so enabling again starts from
        /// a clean state.
        /// </summary>
        protected override void OnDisable()
        {
            if (_fx) {
                GameObjectPool.Back(_fx);
                _fx = null;
            }
            
            StopAllCoroutines();
            base.OnDisable();
        }

        string IUIElement.name => name;

        Transform IUIElement.transform => transform;
    }
}
