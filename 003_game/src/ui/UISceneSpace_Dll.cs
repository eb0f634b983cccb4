/*
 * Holds a portrait model under a generated child content node and runs the IPortraitAct components
 * on the same object as camera-side actions. OnEnable and a change of prefab both call
 * UpdateModel. On disable, the model goes back to GameObjectPool and the cached actions are
 * stopped and dropped, so the next enable starts afresh.
 */
using pure.utils.debug;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;
using XLua;

namespace game.ui
{
    /// <summary>
    /// 受相机控制的模型,
    /// * 包含一个动作回调,用于表示镜头中的动画,与实际执行动画无关
    /// </summary>
    public abstract partial class UISceneSpace_Dll : MonoBehaviour
    {
        [SerializeField] private GameObject _portrait;
        public bool playOnAwake;

        public Camera renderCamera;
        public Vector2 offset;

        public enum SpaceType
        {
            Static,
            Main
        }

        public SpaceType type;
        private Transform _content;
        private GameObject _model;
        private IPortraitAct[] _actions;

        public GameObject prefab
        {
            get { return _portrait; }
            set
            {
                if (_portrait != value)
                {
                    _portrait = value;
                    UpdateModel();
                }
            }
        }

        protected void OnEnable()
        {
            UpdateModel();
        }

        private void EnsureContent()
        {
            if (!_content)
            {
                // The content node shares this object's layer and is not saved in the editor or in
                // builds.
                var go = new GameObject("space content")
                {
                    layer = gameObject.layer,
                    hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild
                };
                _content = go.transform;
                _content.SetParent(transform, false);
            }

            if (_actions == null)
            {
                // Actions are cached once and cleared in OnDisable, so components added later are
                // picked up after the next enable.
                _actions = GetComponents<IPortraitAct>();
            }
        }

        public void Play()
        {
            if (_model)
            {
                // Play queries the components afresh instead of using the cache, and does nothing
                // without a model.
                var amis = GetComponents<IPortraitAct>();
                foreach (var ami in amis)
                {
                    ami.StartAction(_model, _content);
                }
            }
        }

        private void ClearChildren()
        {
            if (_model)
            {
                // The model is returned to the pool rather than destroyed, and _model is cleared
                // in every case.
                GameObjectPool.Back(_model);
            }

            _model = null;
        }

        protected void OnDisable()
        {
            ClearChildren();
            if (_actions != null)
            {
                for (var i = 0; i < _actions.Length; i++)
                {
                    _actions[i].StopAction();
                }

                _actions = null;
            }
        }

        private void UpdateOffset()
        {
            if (renderCamera)
            {
                // Passes the offset to Perspective_LH.Offset for the render camera, only when a
                // camera is assigned.
                Perspective_LH.Offset(renderCamera, offset);
            }
        }
    }
}
