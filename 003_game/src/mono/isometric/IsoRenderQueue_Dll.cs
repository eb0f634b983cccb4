/*
 * Drives replacement rendering passes for an isometric camera. Awake reads the method flags once
 * and creates a raw-background pass, a water component, or both. OnPreRender then calls
 * onPreRenderCall and lets each created pass render with this camera before the camera draws. The
 * two properties tell other code whether each pass is in effect: the component must be active, its
 * flag must be set, and the scene quality level must be at least the setting's graphicLevel.
 */
using UnityEngine;
using pure.refactor;
using UnityEngine.Rendering;
using System;
using game.scene;

namespace game.mono.isometric
{
    [RequireComponent(typeof(Camera), typeof(cam.IsoCameraSetting_Dll))]
    public abstract class IsoRenderQueue_Dll : MonoBehaviour
    {
        [Serializable]
        public class RenderSetting
        {
            [SerializeField] public CompareFunction zTest = CompareFunction.LessEqual;
            [SerializeField] public DepthTextureMode depthMode;
            [SerializeField] public Shader shader;
            [LayerType] [SerializeField] public int mask = 1 << 11;
            [SerializeField] public int renderQueue = 2000;
            [SerializeField] public bool cutoff;
            [SerializeField] public float cutThreshold = 0.5f;

            [SerializeField] public GraphicLevel graphicLevel = GraphicLevel.Simple;
        }

        /// <summary>
        /// These values are compared numerically with SceneManager.qualityLevel, so their declared
        /// order matters.
        /// </summary>
        public enum GraphicLevel
        {
            Fastest = 0,
            Fast = 1,
            Simple = 2,
            Good = 3,
        }


        public Action onPreRenderCall = null;
        [EnumFlag] public RenderReplaceMethod method;

        [SerializeField] public RenderSetting rawSetting = new RenderSetting();
        [SerializeField] public RenderSetting waterSetting = new RenderSetting();

        public bool outline = false;
        public Color outlineColor = Color.black;

        private IsoRenderMethod_RawBackground _rawBackground;
        private IsoRenderMethod_Water _water;


        /// <summary>
        /// Example: a qualityLevel of 2 with rawSetting.graphicLevel set to Good (3) gives false
        /// even when the flag is set. Awake does not check quality, so the pass object can exist
        /// while this property reports false.
        /// </summary>
        public bool rawTextureRendering
        {
            get
            {
                if (!isActiveAndEnabled)
                    return false;

                if ((method & RenderReplaceMethod.RawBackground) == 0)
                    return false;

                if (SceneManager.qualityLevel < (int) rawSetting.graphicLevel)
                    return false;


                return true;
            }
        }

        public bool waterTextureRendering
        {
            get
            {
                if (!isActiveAndEnabled)
                    return false;

                if ((method & RenderReplaceMethod.Water) == 0)
                    return false;


                if (SceneManager.qualityLevel < (int) waterSetting.graphicLevel)
                    return false;

                return true;
            }
        }

        private Camera _camera = null;

        protected void Awake()
        {
            // The flags are read only here; changing method later neither creates nor removes a
            // pass.
            if ((method & RenderReplaceMethod.RawBackground) != 0)
                _rawBackground = new IsoRenderMethod_RawBackground(this, rawSetting);

            if ((method & RenderReplaceMethod.Water) != 0)
                _water = gameObject.AddComponent<IsoRenderMethod_Water>();

            if (!_camera)
                _camera = GetComponent<Camera>();
        }

        protected void OnPreRender()
        {
            if (onPreRenderCall != null)
                onPreRenderCall();

            if (_rawBackground != null)
                _rawBackground.Render(_camera);


            if (_water)
                _water.Render(_camera);
        }

        protected void OnDestroy()
        {
            // Only the raw background pass is disposed here; the water pass is a component added
            // to this GameObject.
            if (_rawBackground != null)
            {
                _rawBackground.Dispose();
                _rawBackground = null;
            }
        }
    }
}
