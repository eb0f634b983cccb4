/*
 * Serializable bone entry made of a bone name and policy flags. The flags can ask for an FBX bone
 * to be added automatically and can mark the bone as the main one. Each flag has a Description
 * attribute that holds its display text.
 */
using System;
using System.ComponentModel;
using pure.refactor;

namespace game
{
    namespace ai
    {
        namespace entity
        {
            [Serializable]
            public struct RoleBoneSetting
            {
                [Flags]
                public enum BonePolicy
                {
                    [Description("自动添加 Fbxbone")] AddFbxBone = 1 << 0,
                    [Description("主骨骼")] IsMain = 1 << 1
                }

                public string name;

                [EnumFlag] public BonePolicy policy;
            }
        }
    }
}
