// Replacement for the xLua runtime: the translator the generated bridges reach as `luaEnv.translator as WrapPusher`
using System;

namespace XLua
{
    public class WrapPusher : ObjectTranslator
    {
        public WrapPusher(LuaEnv env) : base(env)
        {
        }

        public void Push(IntPtr L, object o)
        {
            PushAny(L, o);
        }
    }
}
