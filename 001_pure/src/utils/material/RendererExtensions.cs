using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace pure.utils.material
{
    public static class RendererExtensions
    {
        public static void SetColor(this IList<Renderer> renderers, int key, Color color)
        {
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

        public static void EnableKey(this IList<Material> materials, int key, bool on)
        {
            for (var i = 0; i < materials.Count; i++)
                if (materials[i]) materials[i].SetFloat(key, on ? 1 : 0);
        }
    }
}
