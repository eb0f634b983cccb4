/*
 * Describes local fog influences and applies fog shader state. A probe packs its position,
 * influence band, fog range and color into a FogVO that a fog setting blends toward. FogSetter
 * holds one frame's computed fog and writes it to global shader keywords and vectors, or turns
 * those keywords off.
 */
using UnityEngine;

namespace game.mono.mono
{
    public abstract class FogProbe_Dll : MonoBehaviour
    {
        public FogVO GetVO()
        {
            return new FogVO()
            {
                position = transform.position,
                distance = new Vector2(minDistance, maxDistance),
                fog = new Vector2(fogMin, fogMax),
                color = color
            };
        }

        /// <summary>
        /// Within minDistance the probe applies fully; beyond maxDistance it has no effect.
        /// </summary>
        public float minDistance = 20f;
        public float maxDistance = 30f;
        public Color color = Color.white;
        /// <summary>
        /// Fog start and end distances the setting blends toward near this probe.
        /// </summary>
        public float fogMin = 25f;
        public float fogMax = 60f;
    }

    public struct FogSetter
    {
        [System.Flags]
        public enum Mode
        {
            UseFog = 0x1,
            UseFogY = 0x2
        }

        /// <summary>
        /// UseFog must be set for Enable to turn fog on; UseFogY adds height-based fog around
        /// center.
        /// </summary>
        public Mode mode;
        public Vector4 center;
        public Vector4 fogDistance;
        public Vector4 fogParam;
        public Color color;

        public void Enable()
        {
            // Without UseFog, enabling turns both fog keywords off.
            if ((mode & Mode.UseFog) == 0)
            {
                Disable();
                return;
            }

            Shader.EnableKeyword("FOG_LINEAR");
            if ((mode & Mode.UseFogY) != 0)
            {
                Shader.EnableKeyword("FOG_Y_AXIS");
                // Distance and center are sent only in Y-axis mode.
                Shader.SetGlobalVector("pure_FogDistance", fogDistance);
                Shader.SetGlobalVector("pure_FogCenter", center);
            }

            // fogParam must already hold linear parameters, as FogSetting.calc_params produces.
            Shader.SetGlobalVector("unity_FogParams", this.fogParam);
            Shader.SetGlobalColor("unity_FogColor", this.color);
        }

        /// <summary>
        /// Turns off both keywords; the global vectors and color are left as they are.
        /// </summary>
        public void Disable()
        {
            Shader.DisableKeyword("FOG_LINEAR");
            Shader.DisableKeyword("FOG_Y_AXIS");
        }
    }
}
