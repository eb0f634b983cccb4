/*
 * Serializable skin variant whose materials and effects apply when its conditions match a request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace game.mono.avatar
{
    [Serializable]
    public class SkinVariant
    {
        public SkinVariantCondition[] conditions = new SkinVariantCondition[0];
        public Material[] materials = new Material[0];
        public SkinEffect[] effects = new SkinEffect[0];

        /// <summary>
        /// Only names present on both sides are compared, so {enhance=2} matches {enhance=2,
        /// lod=0}, and an empty condition list matches any request.
        /// </summary>
        public bool Match(IList<SkinVariantCondition> list)
        {
            foreach (var t1 in conditions)
            foreach (var t2 in list)
            {
                if (t2.name != t1.name) continue;
                if (t2.value != t1.value) return false;
            }

            return true;
        }
    }
}
