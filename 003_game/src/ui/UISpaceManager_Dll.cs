/*
 * Sets up the extra cameras for one canvas and draws registered 3D portrait spaces over it. Init
 * runs on Start and on every enable. It finds the canvas, reads its world camera and pixel size,
 * and creates, when absent, an alternative space root holding a render camera for the UISpace
 * layer and an above camera for the UIAboveSpace layer. After the camera on this object renders,
 * OnPostRender has each registered space draw itself. It then renders the above camera with the
 * canvas briefly pointed at it.
 */
using System.Collections.Generic;
using pure.utils.debug;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using XLua;

namespace game.ui
{
    /// <summary>
    /// 对应一个Camera的Canvas管理器
    /// </summary>
    public abstract class UISpaceManager_Dll : MonoBehaviour
    {
        public Canvas targetCanvas;
        [SerializeField] private Transform _alternativeSpace;
        [SerializeField] private Camera _canvasCamera;
        [SerializeField] private Camera _renderCamera;
        [SerializeField] private Camera _aboveCamera;
        private List<PortraitSpace3D> _spaceList = new List<PortraitSpace3D>();
        private Vector2 _pixelViewport;
        public Transform world => _alternativeSpace;

        internal void Start()
        {
            Init();
        }

        internal void OnEnable()
        {
            Init();
        }

        private void Init()
        {
            if (!targetCanvas)
            {
                targetCanvas = GetComponent<Canvas>();
            }

            // Logged, then Init stops; the lines below need a canvas with a worldCamera.
            if (!targetCanvas)
            {
                GlobalLogger.Error("no target canvas found");
                return;
            }

            _canvasCamera = targetCanvas.worldCamera;
            // The viewport is captured only in Init, so a size change takes effect on the next
            // enable.
            _pixelViewport = new Vector2(_canvasCamera.pixelWidth, _canvasCamera.pixelHeight);

            if (!_alternativeSpace)
            {
                _alternativeSpace = new GameObject("Alternative space").transform;
                var renderCameraGo = new GameObject("Alternative camera");
                renderCameraGo.transform.SetParent(_alternativeSpace, true);
                _renderCamera = renderCameraGo.AddComponent<Camera>();
                // One above the canvas camera in depth so it draws after it; clearing only depth
                // keeps the image already drawn.
                _renderCamera.depth = _canvasCamera.depth + 1;
                _renderCamera.cullingMask = 1 << pure.physic.LayerType.UISpace;
                _renderCamera.clearFlags = CameraClearFlags.Depth;
            }

            // Created even when an alternative space was assigned, and parented under that space.
            if (!_aboveCamera)
            {
                var aboveGo = new GameObject("Above UI Camera");
                _aboveCamera = aboveGo.AddComponent<Camera>();
                _aboveCamera.cullingMask = 1 << pure.physic.LayerType.UIAboveSpace;
                _aboveCamera.clearFlags = CameraClearFlags.Depth;
                aboveGo.transform.SetParent(_alternativeSpace, true);
            }
        }

        public void Add(PortraitSpace3D space)
        {
            // Duplicates are ignored, so a space renders at most once per post-render.
            if (!_spaceList.Contains(space)) _spaceList.Add(space);
        }

        public void Remove(PortraitSpace3D space)
        {
            if (_spaceList.Contains(space)) _spaceList.Remove(space);
        }

        protected void OnPreRender()
        {
        }

        protected void OnPostRender()
        {
            for (int i = 0, j = _spaceList.Count; i < j; i++)
            {
                // Spaces render in registration order, each given the render camera, the canvas
                // camera and the cached viewport size.
                _spaceList[i].DoRender(_renderCamera, _canvasCamera, _pixelViewport);
            }

            if (_spaceList.Count > 0)
            {
                // The canvas is pointed at the above camera only for its render and restored right
                // after, so it keeps its own camera the rest of the time.
                targetCanvas.worldCamera = _aboveCamera;
                _aboveCamera.Render();
                targetCanvas.worldCamera = _canvasCamera;
            }
        }
    }
}
