using game.manager;
using game.physic;
using game.scene;
using pure.lua;
using UnityEngine;

// The pieces of a running scene the entity tests share: the Lua bridges the entity code calls and a layer-0 navigator.
static class World
{
    static GameObject s_nav;

    public static void Ready()
    {
        Engine.Start();
        LuaManager.Init();
        LuaManager.luaState.DoString(
            "local nop = function() end\n" +
            "package.loaded.buff_bridge = {setBuffMode = nop, setSightMask = nop, setSlotLock = nop}\n" +
            "local b = package.loaded.BridgeCallLua or {} for _, n in ipairs({'createNpc','getMonsterType','summonNpc','setSummonHost','dispose','talkNpc','collect','pathFinish','pickDrop','rebirth','surroundNpc','setFocus','enterRegion','openDropBox','callNpcFunc','makeInteactiveDrop','activateStation','changeActionMode','partOff','activateMission','randomTeleport','getPickRangeAdd','setOpMode','get','getProperty','getThing','setBatchProperties','saveRecord','checkModule','checkBetPick','getSystemTime'}) do b[n] = b[n] or nop end\n" +
            "package.loaded.BridgeCallLua = b");
        // Another test may have dropped its layer-0 navigator and with it the scene aoi.
        if (!s_nav || SceneCenter.aoi == null)
        {
            Leave();
            s_nav = new GameObject("nav");
            s_nav.AddComponent<mono.physic.Navigator>();
        }
        SceneManager.ready = true;
    }

    // Drops this world's navigator, as a scene unload does.
    public static void Leave()
    {
        if (s_nav) Object.DestroyImmediate(s_nav);
        s_nav = null;
    }

    // The scene's camera as a scene holds it: a camera with its CameraSetting, the setting's data and map sprite.
    public static mono.cam.CameraSetting Camera(Sprite map = null)
    {
        var go = new GameObject("camera");
        go.SetActive(false);
        go.AddComponent<UnityEngine.Camera>();
        var setting = go.AddComponent<mono.cam.CameraSetting>();
        setting.data = ScriptableObject.CreateInstance<mono.cam.CameraData>();
        setting.mapSprite = map;
        go.SetActive(true);
        return setting;
    }

    public static IPhysicScene nav => EntityManager.TryGetNavigator(0, out var n) ? n : null;
}
