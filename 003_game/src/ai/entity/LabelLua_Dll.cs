/*
 * Component whose GetDeco builds a new Lua label decorator from its luaFile, bone and force fields
 * on every call.
 */
using UnityEngine;

namespace game.ai.entity
{
    public abstract class LabelLua_Dll : MonoBehaviour,ILabelDecoSource
    {
        public string luaFile;
        public string bone;
        public bool force;

        ILabelDeco ILabelDecoSource.GetDeco()
        {
            return new LabelDeco_Lua(luaFile){bone = bone, force = force};
        }
    }
}
