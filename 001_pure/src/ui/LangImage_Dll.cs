/*
 * Shows a localized sprite on the IImage component on the same object. The icon key comes from the
 * setter, from value binding, or in Awake from the file name of the image asset. Each change or
 * enable stops the previous load coroutine and starts one that resolves the key through
 * XLang.FindSprite, waits for the asynchronous sprite load and hands the result to the renderer.
 * Disabling or destroying empties and hides the renderer, and enabling loads it again.
 */
using pure.assetdb;
using pure.lang;
using pure.refactor;
using pure.utils.debug;
using pure.utils.fileTools;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace pure.ui
{
    [RequireComponent(typeof(Graphic), typeof(IImage))]
    public abstract class LangImage_Dll : UIBehaviour, IUIElement, IValueField<string>
    {
        [pure.refactor.AssetPtr(typeof(Sprite))]
        public AssetPtr image = new AssetPtr();

        public enum Source
        {
            Static,
            Dynamic,
        }

        [System.NonSerialized] private string _iconId;

        public Source source;

        /// <summary>
        /// 图像图集设置
        /// </summary>
        public string icon
        {
            get { return _iconId; }
            set
            {
                if (_iconId != value)
                {
                    _iconId = value;
                    start_load();
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // A key set before Awake takes precedence; otherwise the asset's file name is used as
            // the key.
            if (!string.IsNullOrEmpty(_iconId))
                return;
            
            if (image != null && !string.IsNullOrEmpty(image.file))
            {
                _iconId = FileTools.GetFileName(image.file);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Looked up once and cached; the RequireComponent attribute declares that an IImage is
            // expected.
            if (_renderer == null)
                _renderer = GetComponent<IImage>();
            start_load();
        }

        private void start_load()
        {
            // Does nothing while inactive; OnEnable calls this again, so a key set in the meantime
            // still gets loaded.
            if (!isActiveAndEnabled)
                return;
            remove_loader();
            if (!string.IsNullOrEmpty(_iconId))
                _proc = StartCoroutine(load_process());
            else if (_renderer != null)
            {
                // An empty key hides the renderer instead of leaving a stale sprite showing.
                _renderer.enabled = false;
            }
            else
                Debug.LogError($"{transform.GetFullPath()} has not renderer", gameObject);
        }

        private System.Collections.IEnumerator load_process()
        {
            if (!isActiveAndEnabled)
                yield break;
            string url;
            if (!XLang.FindSprite(_iconId, out url))
            {
                GlobalLogger.Error($"{transform.GetFullPath()}.iconId {_iconId} lost", gameObject);
                _renderer.enabled = false;
                yield break;
            }

            if (_renderer == null)
            {
                yield break;
            }

            var loader = AssetUtils.Load<Sprite>(url, AssetLife.SceneLife);
            while (!loader.isDone)
            {
                // Stops waiting if the component goes inactive during the load, leaving the
                // renderer as OnDisable left it.
                if (!isActiveAndEnabled)
                    yield break;
                yield return null;
            }

            if (!isActiveAndEnabled)
                yield break;
            // The renderer is enabled even when the load returned no sprite; the failure is only
            // logged.
            _renderer.sprite = loader.asset;
            _renderer.enabled = true;
            if (!loader.asset)
            {
                Debug.LogError($"{url} load fail");
            }
        }

        void remove_loader()
        {
            if (_proc != null)
                StopCoroutine(_proc);
            _proc = null;
        }

        private void clear_renderer()
        {
            if (_renderer != null)
            {
                _renderer.enabled = false;
                _renderer.sprite = null;
            }
        }

        protected override void OnDisable()
        {
            // Hides the renderer and clears its sprite so the sprite does not linger while
            // inactive; OnEnable reloads it.
            clear_renderer();

            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            remove_loader();
            clear_renderer();
            base.OnDestroy();
        }

        /// <summary>
        /// 行为语言值对策
        /// </summary>
        public void SetValue(string val)
        {
            icon = val;
        }

        public string GetValue()
        {
            return _iconId;
        }

        private Coroutine _proc;

        private IImage _renderer = null;

        string IUIElement.name => base.name;

        Transform IUIElement.transform => base.transform;
    }
}
