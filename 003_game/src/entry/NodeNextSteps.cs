/*
 * Defines three login-sequence steps that run as coroutines. The first reloads and starts the Lua
 * runtime, then binds language data and publishes native SDK and config info. The second
 * instantiates the entrance prefab named by the game arguments, at most once per entity. The third
 * either completes a version rotation on reload or asks the native side to start login.
 */
using pure.assetdb;
using pure.native;
using pure.utils.task;
using System.Collections;
using pure.ui;
using UnityEngine;
using pure.lang;
using pure.lua;
using pure.refactor;
using pure.utils.json;
using pure.utils.memory;

namespace game.entry
{
    class LoginNode_StartLua : GameLoginTask
    {
        protected override IEnumerator Run()
        {
            NativeManager.ClearHandler();
            yield return LuaManager.Reload();

            yield return BreakStep.Pause("Luamanger::start");
            yield return LuaManager.Start();

            yield return BreakStep.Pause("Luamanger::onRestart");
            LuaManager.onRestart?.Invoke();

            yield return BreakStep.Pause("Xlang::SetupLuaLang");
            // Binds language data to LuaManager.luaState, so it runs only after Reload and Start
            // have finished.
            XLang.CallLang(LuaManager.luaState);

            yield return BreakStep.Pause("NativeManager::SetAppProperty");
            NativeManager.SetAppProperty("sdkInfo", NativeManager.sdkInfo);
            NativeManager.SetAppProperty("configInfo", NativeManager.configInfo);

        }
    }

    class LoginNode_OpenEntrance : GameTask
    {
        protected override IEnumerator Run()
        {
            // An existing entrance ends the step, so a repeated login pass does not create a
            // second copy.
            if (entity.entrance )
                yield break;

            GameArguments args = entity.args;
            if (string.IsNullOrEmpty(args.entrance))
                yield break;

            PrefabLoader l = new PrefabLoader();
            EntryMonitor.Log("loading args.prefab" + args.entrance);
            // The prefab is loaded with KeepForever, so its asset stays loaded after this step.
            yield return l.Read(args.entrance, AssetLife.KeepForever);
            if (!l.prefab )
            {
                Debug.LogWarning(args.entrance + " load fail");
                yield break;
            }

            EntryMonitor.Log($"loading args.prefab{l.prefab} done", l.prefab);
            GameObject go = Object.Instantiate(l.prefab);
            Object.DontDestroyOnLoad(go);
            // Parented under args.root with worldPositionStays false, so it takes its local
            // transform values relative to the root.
            go.transform.SetParent(args.root.transform, false);
            go.SetActive(true);
            // Recording the instance makes the guard at the top skip later runs.
            entity.entrance = go;

            EntryMonitor.Log($"create new entrance {go} done", go);
        }
    }

    class LoginNode_SdkLogin : GameLoginTask
    {
        protected override IEnumerator Run()
        {
            // Yields one frame before choosing the reload or fresh-login path.
            yield return null;
            if ( main.reload )
            {
                VersionRotateBridge.OnRotateComplete(main.args);
            }
            else
            {
                // A fresh start sends a startLogin message through NativeManager.OnReply.
                JsonObject o = new JsonObject();
                o.Add("method", "startLogin");
                NativeManager.OnReply(o);
            }
            isDone = true;
        }
    }
}
