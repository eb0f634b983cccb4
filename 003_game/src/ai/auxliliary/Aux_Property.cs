/*
 * Declares a string-keyed float property store that concrete data auxiliaries implement.
 */
using game.ai.entity;
using pure.utils.memory;
using XLua;

namespace game.ai.auxliliary
{
    public abstract class Aux_Property : DataAuxilary
    {
        public abstract float Get(string key);
        public abstract void Set(string key, float v);
    }
}
