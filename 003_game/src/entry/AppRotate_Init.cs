/*
 * Loads the Lua files, then calls the xlang module's init with the language setting, inside the
 * Lua environment the rotator created.
 */
using pure.lang;
using pure.lua;
using System.Collections;

namespace game.entry
{
    class AppRotate_Init : AppRotateTask
    {
        protected override IEnumerator Run()
        {
            yield return null;
            for (IEnumerator e = LuaManager.LoadFile(); e.MoveNext(); )
            {
                yield return null;
            }
            {
                string language = XLang.GetLangSetting();
                var luaEnv = ctx.luaState;
                luaEnv.Require<XLua.LuaTable>("xlang", "chunk").Get<XLua.LuaFunction>("init").Action(language);
            }
        }
    }
}
