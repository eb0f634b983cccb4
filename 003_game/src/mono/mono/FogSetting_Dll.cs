/*
 * Computes linear fog for a camera on every render, centered on the camera's current target.
 * Before each render it starts from the base color and range, blends them toward nearby probes
 * when dynamic, converts the range to shader parameters and enables them through a FogSetter.
 * After the render, or on disable, the fog keywords are turned off again, since they are global
 * shader state.
 */
using game.cam;
using UnityEngine;

namespace game.mono.mono
{
    [RequireComponent(typeof(Camera), typeof(ICameraControl))]
    public abstract class FogSetting_Dll : MonoBehaviour
    {
        public enum Method
        {
            /// <summary>
            /// YAxis also enables height fog around the target; ViewDepth uses linear fog alone.
            /// </summary>
            YAxis = 0,
            ViewDepth = 1
        }

        public Method method = Method.YAxis;

        public float fogMin = 5f;
        public float fogMax = 10f;
        public Color fogColor = Color.white;
        public bool updateRange = true;
        /// <summary>
        /// Scales the offset to each probe per axis before measuring; for example (1,0,1) ignores
        /// height difference.
        /// </summary>
        public Vector3 axisScalar = Vector3.one;
        public bool dynamic;
        public FogProbe_Dll[] probes = new FogProbe_Dll[0];

        private ICameraControl _cam;
        private FogSetter _setting;

        /// <summary>
        /// Set on enable and cleared on disable; while false, no fog is computed or applied.
        /// </summary>
        public bool activate { get; set; }

        protected void OnEnable()
        {
            if (this._cam == null)
                this._cam = GetComponent<ICameraControl>();
            activate = true;
        }

        protected void OnPreRender()
        {
            if (this._cam == null)
                return;
            if (!this.activate) return;
            // Without a target, the fog center is the world origin.
            var center = this._cam.currentTarget != null ? this._cam.currentTarget.position : Vector3.zero;
            var color = fogColor;
            var range = new Vector2(fogMin, fogMax);
            calc_distance_color(center, ref color, ref range);
            var param = calc_params(range);
            var setting = FogSetter.Mode.UseFog;
            if (method == Method.YAxis)
                setting |= FogSetter.Mode.UseFogY;
            // The setting is kept so EnableSetting can reapply it without recomputing.
            this._setting = new FogSetter()
            {
                mode = setting,
                color = color,
                fogDistance = range,
                fogParam = param,
                center = center
            };
            this._setting.Enable();
        }

        /// <summary>
        /// Reapplies the last computed fog, only while enabled and active.
        /// </summary>
        public void EnableSetting()
        {
            if (!isActiveAndEnabled)
                return;
            if (!activate) return;
            this._setting.Enable();
        }

        /// <summary>
        /// Turns fog keywords off, only while enabled and active.
        /// </summary>
        public void DisableSetting()
        {
            if (!isActiveAndEnabled)
                return;
            if (!activate) return;
            this._setting.Disable();
        }

        /// <summary>
        /// Returns the Vector4 layout Unity uses for linear fog parameters, where fog factor equals
        /// distance times z plus w. Example: range 5 to 10 gives z = -0.2 and w = 2, so distance 5
        /// yields 1 and distance 10 yields 0.
        /// </summary>
        private static Vector4 calc_params(Vector2 v)
        {
            var p4 = Vector4.zero;
            p4.z = -1f / (v.y - v.x);
            p4.w = v.y / (v.y - v.x);
            return p4;
        }

        private void calc_distance_color(Vector3 camPos, ref Color sourceColor, ref Vector2 sourceRange)
        {
            // Probes count only when dynamic is set; each blends from the result of the previous
            // one, so their order matters.
            if (!dynamic) return;
            for (var i = 0; i < this.probes.Length; i++)
            {
                var probe = probes[i];
                var vo = probe.GetVO();
                calc_vo(camPos, vo, ref sourceColor, ref sourceRange);
            }
        }

        private void calc_vo(Vector3 camPos, FogVO vo, ref Color sourceColor, ref Vector2 sourceRange)
        {
            var dis = vo.position - camPos;
            dis.Scale(axisScalar);
            var d = dis.magnitude;
            // Weight is 1 inside the near distance, 0 beyond the far one, linear between. Example:
            // band 20 to 30 at distance 25 gives 0.5, halfway to the probe's color.
            d = 1 - (d - vo.distance.x) / (vo.distance.y - vo.distance.x);
            if (d < 0) d = 0;
            if (d > 1) d = 1;
            sourceColor = Color.Lerp(sourceColor, vo.color, d);
            // The fog range is blended only when updateRange is set; color always is.
            if (updateRange)
                sourceRange = Vector2.Lerp(sourceRange, vo.fog, d);
        }

        protected void OnPostRender()
        {
            if (this._cam == null)
                return;
            disable_fog_setting();
        }

        private static void disable_fog_setting()
        {
            Shader.DisableKeyword("FOG_LINEAR");
            Shader.DisableKeyword("FOG_Y_AXIS");
        }

        protected void OnDisable()
        {
            disable_fog_setting();
            activate = false;
        }
    }
}
