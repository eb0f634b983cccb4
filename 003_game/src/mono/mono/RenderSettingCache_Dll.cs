/*
 * Stores a full set of lighting, fog, reflection and skybox values and applies them to
 * RenderSettings while the component is at the top of a static stack. Enabling pushes the
 * component and applies its values at once, then again one frame later if it is still on top.
 * Disabling removes it and reapplies the values of whichever component is then last. When the
 * stack becomes empty, the global settings keep the last values applied.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace game.mono.mono
{
    public abstract class RenderSettingCache_Dll : MonoBehaviour
    {
        /// <summary>
        /// Ordered by enable time; the last entry is current.
        /// </summary>
        private static readonly List<RenderSettingCache_Dll> cacheList = new List<RenderSettingCache_Dll>();
        public Color ambientEquatorColor;
        public Color ambientGroundColor;
        public float ambientIntensity;
        public Color ambientLight;
        public AmbientMode ambientMode;
        public SphericalHarmonicsL2 ambientProbe;
        public Color ambientSkyColor;
        public Cubemap customReflection;
        public DefaultReflectionMode defaultReflectionMode;
        public int defaultReflectionResolution;
        public int reflectionBounces;
        public float reflectionIntensity;
        public float flareFadeSpeed;
        public float flareStrength;
        public bool fog;
        public Color fogColor;
        public FogMode fogMode;
        public float fogDensity;
        public float fogStartDistance;
        public float fogEndDistance;
        public float haloStrength;
        public Color subtractiveShadowColor;
        public Material skybox;
        public Light sun;

        private static void push_cache(RenderSettingCache_Dll cache)
        {
            // A component that is already listed is neither moved to the top nor reapplied.
            if(!cacheList.Contains(cache))
            {
                cacheList.Add(cache);
                cache.private_setup();
            }
        }

        /// <summary>
        /// cache is set to current even when the result is false; the result is true only when a
        /// current entry exists and its object belongs to scene.
        /// </summary>
        internal static bool TryGetCurrentSetting(Scene scene, out RenderSettingCache_Dll cache)
        {
            cache = current;
            return cache && cache.gameObject.scene == scene;
        }

        private static void release_from_cache(RenderSettingCache_Dll cache)
        {
            // Also runs when the removed entry was not the top, in which case it reapplies the
            // unchanged top's values.
            if(cacheList.Remove(cache) && cacheList.Count > 0)
            {
                cacheList[cacheList.Count - 1].private_setup();
            }
        }

        internal static RenderSettingCache_Dll current
        {
            get
            {
                if(cacheList.Count == 0)
                {
                    return null;
                }
                return cacheList[cacheList.Count - 1];
            }
        }

        protected void OnEnable()
        {
            push_cache(this);
            StartCoroutine(retry_on_delay());
        }

        /// <summary>
        /// Waits one frame, and is skipped if another component was enabled in the meantime and is
        /// now current.
        /// </summary>
        private IEnumerator retry_on_delay()
        {
            yield return null;
            if (current == this)
            {
                this.private_setup();
            }
        }

        /// <summary>
        /// Copies every stored field onto RenderSettings, so fields left at their defaults
        /// overwrite the globals as well.
        /// </summary>
        private void private_setup()
        {
            RenderSettings.ambientEquatorColor = this.ambientEquatorColor;
            RenderSettings.ambientGroundColor = this.ambientGroundColor;
            RenderSettings.ambientIntensity = ambientIntensity;
            RenderSettings.ambientLight = ambientLight;
            RenderSettings.ambientMode = ambientMode;
            RenderSettings.ambientProbe = ambientProbe;
            RenderSettings.ambientSkyColor = ambientSkyColor;
            RenderSettings.customReflection = this.customReflection;
            RenderSettings.defaultReflectionMode = defaultReflectionMode;
            RenderSettings.defaultReflectionResolution = defaultReflectionResolution;
            RenderSettings.reflectionBounces = reflectionBounces;
            RenderSettings.reflectionIntensity = reflectionIntensity;
            RenderSettings.flareFadeSpeed = this.flareFadeSpeed;
            RenderSettings.flareStrength = flareStrength;
            RenderSettings.fog = fog;
            RenderSettings.fogColor = fogColor;
            RenderSettings.fogMode = fogMode;
            RenderSettings.fogDensity = this.fogDensity;
            RenderSettings.fogStartDistance = this.fogStartDistance;
            RenderSettings.fogEndDistance = this.fogEndDistance;
            RenderSettings.haloStrength = this.haloStrength;
            RenderSettings.subtractiveShadowColor = subtractiveShadowColor;
            RenderSettings.skybox = skybox;
            RenderSettings.sun = sun;
        }

        protected void OnDisable()
        {
            release_from_cache(this);
        }
    }
}
