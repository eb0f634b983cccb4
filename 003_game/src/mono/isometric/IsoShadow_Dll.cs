/*
 * Sets up a camera with a replacement shader keyed on the RenderTarget tag. On each Draw it
 * publishes, as global shader values, a shadow matrix built from the up vector, the origin and
 * dir, together with color.
 */
using UnityEngine;
using pure.utils.mathTools;

namespace game.mono.isometric
{
    [RequireComponent(typeof(Camera))]
    public abstract class IsoShadow_Dll : IsoBase
    {
        public Color color = Color.black;
        public Vector3 dir = new Vector3(1, -1, 0);

        private Camera _camera;

        protected override void OnEnable()
        {
            // The shader is assigned only the first time, while _camera is still unset.
            if (!_camera)
            {
                _camera = GetComponent<Camera>();
                var shader = Shader.Find("Pure/Shadow/IsometricRenderer");
                _camera.SetReplacementShader(shader, "RenderTarget");
            }

            base.OnEnable();
        }

        protected override void Draw()
        {
            var matrix = MatrixUtils.CalcShadowMatrix(Vector3.up, Vector3.zero, dir);
            Shader.SetGlobalMatrix("_ISO_SHADOW_MATRIX", matrix);
            Shader.SetGlobalColor("_ISO_SHADOW_COLOR", color);
        }
    }
}
