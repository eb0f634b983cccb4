/*
 * Loads a prefab from an asset address, takes an instance from GameObjectPool and parents it under
 * the RTSpaceCore's space transform, where the image component displays it. Changing the prefab or
 * re-enabling the object restarts the load coroutine. Disabling or destroying the object stops
 * that coroutine and returns the instance to the pool. A horizontal drag rotates the instance
 * about the Y axis. PlayFx runs a child PortraitSkill_Dll and raises the string event with this
 * object's name when the skill completes. Listeners can be C# delegates or Lua functions.
 */
using System;
using System.Collections;
using System.Linq;
using pure.assetdb;
using pure.refactor;
using pure.scene.asset;
using pure.ui;
using pure.utils.debug;
using pure.utils.events;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace game.ui
{
    /// <summary>
    /// 模型效果
    /// </summary>
    public abstract class RTEffect_Dll :
        UIBehaviour,
        IUIElement,
        IValueField<string>,
        IPointerDownHandler,
        IDragHandler,
        IUIComplete,
        IEventDispatcher<string>,
        ILuaEvent
    {
        [SerializeField]
        [Asset(typeof(GameObject))]
        private string _prefab;

        public string prefab {
            get { return _prefab; }
            // Only a different value triggers a reload. start_load returns at once while the
            // component is inactive, and OnEnable loads the current value later.
            set {
                if (_prefab != value) {
                    _prefab = value;
                    start_load();
                }
            }
        }

        [SerializeField]
        private RTSpaceCore _image;

        [PropertyDescriptor("自动播放技能")]
        public bool autoSkill;

        /// <summary>
        /// Raised with this GameObject's name when a skill started by PlayFx reports completion.
        /// </summary>
        private readonly SimpleEvent<string> _event = new SimpleEvent<string>();

        private Coroutine _proc;
        private GameObject _effect;

        public float startOrient = 0;
        public bool draggable;
        public float dragSpeed;
        private RectTransform _rectTransform;
        private Vector2 _pressPos;
        private Camera _canvasCamera;
        /// <summary>
        /// The current Y rotation in degrees. OnEnable resets it to startOrient, and OnDrag adds to
        /// it.
        /// </summary>
        private float _orient;

        protected override void OnEnable()
        {
            base.OnEnable();

            // If no RTSpaceCore was assigned in the inspector, one on the same GameObject is used.
            if (_image == null) {
                _image = GetComponent<RTSpaceCore>();
            }

			if (!_rectTransform) {
                _rectTransform = GetComponent<RectTransform>();
            }

            _orient = startOrient;
            start_load();
        }

        private void start_load()
        {
            if(!isActiveAndEnabled) return;

            // Stops any load still running, so only one coroutine can set _effect at a time.
            remove_loader();
            if (!string.IsNullOrEmpty(_prefab)) {
                _proc = StartCoroutine(load_process());
            } else {
                _image.enabled = false;
            }
        }

        /// <summary>
        /// Resolves the address to a path and loads the prefab step by step. It then waits until
        /// the image has a space transform, swaps the old instance for a new pooled one, orients
        /// and activates it, and hooks up the optional bullet effect and camera settings.
        /// </summary>
        private IEnumerator load_process()
        {
            // An address that cannot be resolved logs the full hierarchy path of this object and
            // hides the image.
            if (!AssetUtils.AddressToPath<GameObject>(_prefab, out string path)) {
                GlobalLogger.Error($"{GameObjectUtils.GetFullPath(transform, null)} prefab image {_prefab} is nil");
                _image.enabled = false;
                yield break;
            }

            _image.enabled = true;

            PrefabLoader ldr = new PrefabLoader();
            IEnumerator loading = ldr.Load(path, AssetLife.KeepForever);
            // Advances the loader's enumerator one step per frame until it finishes, so the load
            // is spread across frames.
            while (loading.MoveNext()) {
                yield return null;
            }

            if (ldr.prefab == null)
                yield break;

            // The object may have been disabled while loading; in that case nothing is
            // instantiated.
            if (!isActiveAndEnabled)
                yield break;

            // The space transform may not exist yet, so the coroutine polls once per frame until
            // it does.
            while (_image.space == null) {
                yield return null;
            }

            // Returns the previous instance to the pool before the new one takes its place.
            clear_renderer();

            var go = ldr.prefab;
            _effect = GameObjectPool.Get(go);
            _effect.transform.SetParent(_image.space, false);
            if (draggable) {
                // A draggable effect takes the prefab's own Y rotation as its start and overwrites
                // startOrient. Later OnEnable calls therefore reset to this value instead of the
                // inspector value.
                _orient = startOrient = go.transform.rotation.eulerAngles.y;
                _effect.transform.eulerAngles = new Vector3(0, _orient, 0);
            } else {
                _effect.transform.eulerAngles = new Vector3(0, startOrient, 0);
            }
            
            GameObjectUtils.SetActive(_effect, true);

            var act = _effect.GetComponent<FxBulletPrefab_Dll>();
            if(act)
                act.Play();

            // The camera settings come from the new instance and are null when it has no
            // PortraitSetting_Dll.
            _image.cameraSetting = _effect.GetComponent<PortraitSetting_Dll>();
            _image.enabled = true;

            if (autoSkill) {
                PlayFx();
            }
        }

        private void remove_loader()
        {
            if (_proc != null) {
                StopCoroutine(_proc);
            }

            _proc = null;
        }

        /// <summary>
        /// Clears the field first, so _effect never keeps a stale reference. The instance goes back
        /// to the pool only if it is still a child of the image's space.
        /// </summary>
        private void clear_renderer()
        {
            var instance = _effect;
            _effect = null;

            if (!_image || !instance) {
                return;
            }

            if (instance.transform.parent == _image.space) {
                GameObjectPool.Back(instance);
            }
        }

        protected override void OnDisable()
        {
            // Clearing the cached camera makes ensure_camera read the Canvas camera again after
            // the next enable.
            _canvasCamera = null;
            clear_renderer();
            remove_loader();
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            remove_loader();
            clear_renderer();
            RemoveAllListeners();
            base.OnDestroy();
        }

        #region impement interface IValueField<string>
        void IValueField<string>.SetValue(string val)
        {
            prefab = val;
        }

        string IValueField<string>.GetValue()
        {
            return _prefab;
        }
        #endregion

        /// <summary>
        /// 播放特效
        /// </summary>
        public void PlayFx()
        {
            if(!_effect) return;
            
            PortraitSkill_Dll sk = _effect.GetComponentInChildren<PortraitSkill_Dll>();
            if (sk) {
                // A one-shot hook: after firing, it removes every listener on the skill's
                // onComplete, so each Play raises the event at most once.
                sk.onComplete.AddListener(()=> {
                    _event.Invoke(name);
                    sk.onComplete.RemoveAllListeners();
                });
                sk.Play();
            }
        }

        /// <summary>
        /// 停止播放特效
        /// </summary>
        public void StopFx()
        {
            if(!_effect) return;
            
            PortraitSkill_Dll sk = _effect.GetComponentInChildren<PortraitSkill_Dll>();
            if (sk) {
                sk.StopAction();
                // Removing the completion listeners means a stopped skill does not raise the
                // event.
                sk.onComplete.RemoveAllListeners();
            }
        }

        public void ClearFx()
        {
            if (!_effect)
                return;

            PortraitSkill_Dll p = _effect.GetComponentInChildren<PortraitSkill_Dll>();
            if (p) {
                p.Dispose();
            }
        }

        private void ensure_camera()
        {
            if (!_canvasCamera) {
                var c = GetComponentInParent<Canvas>();
                // Caches the worldCamera of the nearest parent Canvas. For an overlay canvas this
                // is null, which RectTransformUtility treats as screen space.
                _canvasCamera = c.worldCamera;
            }
        }
        
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (!draggable) return;
            
            ensure_camera();
            // Stores the press point in the rect's local coordinates; OnDrag measures from it.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, eventData.position, _canvasCamera, out _pressPos);
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (!draggable) return;
            
            // Reuses the camera cached in OnPointerDown, because the event system sends a press
            // before any drag.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, eventData.position, _canvasCamera, out Vector2 pos);
            
            // Measures the distance since the last event, not since the press. For example, with
            // dragSpeed 0.5, moving left by 10 local units gives offX = 10 and adds 5 degrees to
            // _orient.
            float offX = _pressPos.x - pos.x;
            _orient += offX * dragSpeed;
            _pressPos = pos;
            
            if(_effect)
                _effect.transform.eulerAngles = new Vector3(0, _orient, 0);
            
        }

        public void RemoveAllListeners()
        {
            _event.RemoveAllListeners();
        }

        void ILuaEvent.AddListener(XLua.LuaFunction call)
        {
            // The Lua function is cast to Action<string> before it is registered.
            _event.AddListener(call.Cast<Action<string>>());
        }

        void ILuaEvent.RemoveListener(XLua.LuaFunction call)
        {
            _event.RemoveListener(call.Cast<Action<string>>());
        }

        public void AddListener(Action<string> action)
        {
            _event.AddListener(action);
        }

        public void RemoveListener(Action<string> action)
        {
            _event.RemoveListener(action);
        }
    }
}
