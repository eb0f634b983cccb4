/*
 * Attaches one FlyExpUnit per non-null Lua table to the follow target, and all of them share the
 * same callback; a null array or a follow target that is not an IModelEntity makes the call do
 * nothing.
 */
using dl.ui;
using game.ai.entity;
using game.manager;
using pure.stateMachine;
using UnityEngine;
using XLua;

namespace dl.ai
{
    [LuaCallCSharp, pure.lua.LuaNameSpace]
    public static class Action_FlyExp
    {
        [pure.lua.LuaNameSpace]
        public static void Execute(LuaTable[] units, LuaFunction callback)
        {
            if (units == null)
                return;
            var host = SceneCenter.followTarget as IModelEntity;
            if (host == null)
                return;

            for (var i = 0; i < units.Length; ++i)
            {
                var vo = units[i];
                if (vo == null)
                    continue;
                var unit = new FlyExpUnit(vo, callback);
                host.Attach(unit);
            }
        }
    }

}
