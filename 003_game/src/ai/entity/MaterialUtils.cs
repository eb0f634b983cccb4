/*
 * Toggles the occlusion pass and sets a plane shadow origin on materials. Occlusion only acts on
 * shaders whose name contains Skinnable or matches one of two fixed names.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game.ai.entity
{
    public static class MaterialUtils
    {
        /// <summary>
        /// Property id looked up once and reused for every SetVector call.
        /// </summary>
        static readonly int PlaneShadowZero = Shader.PropertyToID("_PlaneShadowZero");
        static bool validate(this Shader sh)
        {
            string s = sh.name;
            return s.Contains("Skinnable") || s == "Pure/Toon/Diffuse"|| s== "Pure/Sequence/Diffuse";
        }

        /// <summary>
        /// The Always pass is enabled only when on is true and the material has OCCLUSION_ON;
        /// otherwise it is disabled. Null materials and shaders are skipped.
        /// </summary>
        public static void SetOcclusion(IList<Material> materials, bool on)
        {
            if (materials == null || materials.Count==0)
            {
                return;
            }

            for (int i = 0; i < materials.Count; i++)
            {
                Material mat = materials[i];

                if (!mat) continue;

                var sh = mat.shader;

                if (!sh) continue;
                if (!sh.validate()) continue;

                var ok = on && mat.IsKeywordEnabled("OCCLUSION_ON");
                mat.SetShaderPassEnabled("Always",ok);
            }
        }

        /// <summary>
        /// Sets the vector on every non-null material, with no shader check.
        /// </summary>
        public static void SetPlaneShadowZero(IList<Material> materials,Vector3 p)
        {
            if (materials == null)
            {
                return;
            }
            foreach (Material mat in materials)
            {
                if (!mat) continue;
                mat.SetVector(PlaneShadowZero,p);
            }
        }

        public static void SetOcclusion(Material mat, bool on)
        {
            if (!mat)
            {
                return;
            }

            var sh = mat.shader;
            if (!sh || !sh.validate())
            {
                return;
            }

            var ok = on && mat.IsKeywordEnabled("OCCLUSION_ON");

            mat.SetShaderPassEnabled("Always", ok);
        }
    }
}
