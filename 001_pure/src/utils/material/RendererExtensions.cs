/*
 * Applies one property value across many renderers or materials at once, using the property ids
 * from ShaderProperty. Null or destroyed entries are skipped through Unity's object truth test.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace pure.utils.material
{
    public static class RendererExtensions
    {
        /// <summary>
        /// Sets the tint colour where the shader has one, otherwise the main colour.
        /// </summary>
        public static void SetColor(this Material material, Color color)
        {
            // Prefers _TintColor because shaders that have it use it in place of _Color.
            material.SetColor(material.HasProperty(ShaderProperty.TintColor) ? ShaderProperty.TintColor : ShaderProperty.Color, color);
        }

        /// <summary>
        /// A copy of material with the same shader, properties and keywords.
        /// </summary>
        public static Material CreateMaterial(this Material material)
        {
            // Unity's copy constructor, so changes to the copy leave the source asset alone.
            return new Material(material);
        }

        public static void SetColor(this IList<Renderer> renderers, int key, Color color)
        {
            // Renderer.material makes a per-renderer material instance on first access, so shared
            // material assets stay unchanged.
            for (var i = 0; i < renderers.Count; i++)
                if (renderers[i]) renderers[i].material.SetColor(key, color);
        }

        public static void SetFloat(this IList<Renderer> renderers, int key, float value)
        {
            for (var i = 0; i < renderers.Count; i++)
                if (renderers[i]) renderers[i].material.SetFloat(key, value);
        }

        public static void SetShadowCast(this IList<Renderer> renderers, ShadowCastingMode mode)
        {
            for (var i = 0; i < renderers.Count; i++)
                if (renderers[i]) renderers[i].shadowCastingMode = mode;
        }

        public static void SetRenderQueue(this IList<Material> materials, int queue)
        {
            for (var i = 0; i < materials.Count; i++)
                if (materials[i]) materials[i].renderQueue = queue;
        }

        /// <summary>
        /// Switches a toggle-style float property to 1 or 0 instead of enabling a shader keyword.
        /// </summary>
        public static void EnableKey(this IList<Material> materials, int key, bool on)
        {
            for (var i = 0; i < materials.Count; i++)
                if (materials[i]) materials[i].SetFloat(key, on ? 1 : 0);
        }
    }
}
