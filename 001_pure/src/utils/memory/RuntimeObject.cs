/*
 * Records the material copies that Renderer.materials hands out through GetMaterials, so that
 * Destory can later destroy every recorded one together and empty the record.
 */
using System.Collections.Generic;
using UnityEngine;

namespace pure.utils.memory
{
    public static class RuntimeObject
    {
        private static readonly List<Object> s_objects = new List<Object>();

        public static Material[] GetMaterials(this Renderer r)
        {
            var mats = r.materials;
            s_objects.AddRange(mats);
            return mats;
        }

        public static void Destory()
        {
            foreach (var o in s_objects)
            {
                if (o) Object.Destroy(o);
            }
            s_objects.Clear();
        }
    }
}
