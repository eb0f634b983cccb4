/*
 * Asset holding a skin's variants, searched in array order by the conditions of a request.
 */
using game.mono.avatar;
using UnityEngine;

namespace game.mono.avatar
{
    //皮肤变种
    public abstract class AvatarVariant_Dll : ScriptableObject
    {
        public SkinVariant[] varients = new SkinVariant[0];

        public bool TryGet(SkinVariantCondition[] conditions, out SkinVariant sk)
        {
            // The first match wins, so a variant with no conditions matches any request and
            // shadows every entry after it.
            foreach (var v in varients)
            {
                if (!v.Match(conditions)) continue;
                sk = v;
                return true;
            }

            sk = null;
            return false;
        }
    }
}
