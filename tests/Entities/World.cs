using game.manager;
using game.physic;
using game.scene;
using pure.lua;
using UnityEngine;

// The pieces of a running scene the entity tests share: the Lua bridges the entity code calls and a layer-0 navigator.
static class World
{
    static bool s_ready;

    public static void Ready()
    {
        if (s_ready) return;
        s_ready = true;
        Engine.Start();
        LuaManager.Init();
        LuaManager.luaState.DoString(
            "local nop = function() end\n" +
            "package.loaded.buff_bridge = {setBuffMode = nop, setSightMask = nop, setSlotLock = nop}");
        new GameObject("nav").AddComponent<mono.physic.Navigator>();
        SceneManager.ready = true;
    }

    public static IPhysicScene nav => EntityManager.TryGetNavigator(0, out var n) ? n : null;
}
