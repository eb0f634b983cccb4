/*
 * Holds one part's skin data (mesh, skinned renderer, materials, variant asset and effects) and
 * provides the ordering helper the mesh combiners call before merging parts.
 */
using System.Collections.Generic;
using game.ai.entity;
using UnityEngine;

namespace game.mono.avatar
{
    //装备涉及的部件所需要的信息，不能依赖第三方参数
    public abstract class AvatarInfo_Dll : MonoBehaviour
    {
        public Mesh mesh;
        public SkinnedMeshRenderer smr;
        public Material[] materials = new Material[0];
        public AvatarVariant_Dll variant;
        public SkinEffect[] effects = new SkinEffect[0];


        /// <summary>
        /// Moves the first part whose renderer name RoleBone.IsMainBone accepts to index 0 by
        /// swapping, then stops. Parts without avatar info are skipped, and with no match the list
        /// is left unchanged.
        /// </summary>
        internal static void Sort(IList<AvatarPart> avatars)
        {
            for (var i = 0; i < avatars.Count; i++)
            {
                var part = avatars[i];
                var pa = part.avatar;
                if (!pa) continue;
                if (!RoleBone.IsMainBone(pa.smrName)) continue;
                var ap = avatars[0];
                avatars[0] = part;
                avatars[i] = ap;
                return;
            }
        }

        //皮肤部分
        public string smrName => smr ? smr.name : string.Empty;

        /// <summary>
        /// Returns false with sk null when no variant asset is set; otherwise it returns the
        /// asset's first matching variant.
        /// </summary>
        public bool TryGet(SkinVariantCondition[] conditions, out SkinVariant sk)
        {
            sk = null;
            if (!variant) return false;
            if (variant.TryGet(conditions, out sk)) return true;
            return false;
        }
    }

    public class AvatarPart
    {
        public RenderSlot slot;
        public GameObject prefab;
        public AvatarInfo_Dll avatar;
    }
}
