/*
 * Applies a requested skin variant to an object. It finds the object's AvatarInfo_Dll, picks the
 * variant matching variant as enhance, puts that variant's materials on the skinned renderer, and
 * registers bones and effects with effects.
 */
using pure.scene.asset;
using UnityEngine;

namespace game.mono.avatar
{
    //生成表现数据
    public struct SkinVariantBuilder
    {
        //执行的对象
        public GameObject    obj;

        public SkinBoneEffect effects;
        //请求的皮肤变体
        public int           variant;

        private static AvatarInfo_Dll get_avatar(GameObject obj)
        {
            return obj.GetComponentInChildren<AvatarInfo_Dll>();
        }

        /// <summary>
        /// Shared static conditions; Execute overwrites the value each time.
        /// </summary>
        private static SkinVariantCondition[] s_conditions =
        {
            new SkinVariantCondition { name = "enhance" },
        };

        public void Execute()
        {
            if (!obj) return;
            var avatar = get_avatar(obj);
            if (!avatar) return; //可能是预制
            s_conditions[0].value = variant;
            if (!avatar.TryGet(s_conditions, out var sk)) return;
            var rds = obj.GetComponentsInChildren<Renderer>();
            foreach (var rd in rds)
            {
                // With no smr set, every child renderer gets the variant materials; otherwise only
                // renderers whose name equals the smr's name.
                if (avatar.smr == null || avatar.smr.name == rd.name)
                    rd.materials = sk.materials;
            }
            if (effects != null)
            {
                // Bones go in before effects because SkinBoneEffect ignores effects whose bone
                // name is not yet registered.
                var bones = obj.GetComponentsInChildren<FbxBone_Dll>();
                foreach (var bone in bones)
                    effects.Add(bone);

                var list = sk.effects;
                foreach (var effect in list)
                    effects.Add(effect);
            }
        }
    }
}
