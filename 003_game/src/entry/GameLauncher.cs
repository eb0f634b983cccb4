/*
 * Unity runs Start as a coroutine on this component. It applies settings from args and starts the
 * ticker, then waits for the AOT loader to finish. After that it starts the hotfix ticker, native
 * and net layers, registers the bind actions, sets up the canvases, and waits on a new GameEntity.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using game.central;
using game.manager;
using game.mediator;
using game.native;
using game.net;
using pure.assetdb;
using pure.database.tree;
using pure.lua;
using pure.native;
using pure.stateMachine.machine;
using pure.ticker;
using UnityEngine;

namespace game.entry
{
    /// <summary>
    /// The start object: runs the AOT loader, then the hotfix start-up and the game entity.
    /// </summary>
    public class GameLauncher : MonoBehaviour
    {
        public GameArguments args = new GameArguments();

        private IEnumerator Start()
        {
            args.root = gameObject;
            EntryMonitor.policy = BreakStep.policy = args.entryLog;
            LuaManager.serverMode = args.serverMode;
            GameTicker.Start();
            var aot = (AppAotLoader)AotLoaderFactory.GetLoader();
            aot.root = gameObject;
            aot.assemblies = args.assemblies;
            aot.metadatas = new string[0];
            // Everything below waits for the loader, including NativeManager.sdkInfo, which takes
            // a value the loader holds.
            yield return aot.Start();
            NativeManager.sdkInfo = aot.sdkInfo;
            HotfixTicker.Start();
            HotfixNative.Start();
            HotfixNet.Start();
            // RunClassConstructor forces the static constructors of Bin2Tree and CpxMachineFactory
            // to run; each lambda is stored in its BindRunner field and also registered under its
            // BindMethod.
            BindRunner.Add(BindMethod.Tree, BindRunner.treeBind = () => RuntimeHelpers.RunClassConstructor(typeof(Bin2Tree).TypeHandle));
            BindRunner.Add(BindMethod.Machine, BindRunner.machineBind = () => RuntimeHelpers.RunClassConstructor(typeof(CpxMachineFactory).TypeHandle));
            CanvasManager.Init(args.layerSetting);
            var entity = new GameEntity { args = args };
            AppCenter.entity = entity;
            yield return entity.Start();
        }
    }
}
