/*
 * A static switchboard for scene changes, exposed to Lua. ChangeScene resets readiness, lockers
 * and special mode. It then builds a SceneEntity from the given data, with the old current as
 * previous, completes a pending go-to-scene host task whose destination matches, and marks the
 * place as entered. CallSceneLoaded and CallSceneStart are the later steps: they bind the Lua
 * SceneManager table on first use, fire one-shot completion listeners and Lua hooks, and set
 * ready. Lockers added with AddLocker combine their mode flags into specialMode. A cache of
 * entered places answers HasEnterScene, falling back to Lua.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using game.ai.machine;
using game.manager;
using game.ui;
using pure.assetdb;
using pure.behavior;
using pure.lua;
using pure.stateMachine;
using pure.stateMachine.core;
using pure.stateMachine.machine;
using pure.utils.debug;
using pure.utils.events;
using pure.utils.memory;
using UnityEngine.UI;
using XLua;

namespace game.scene
{
    [LuaCallCSharp,LuaNameSpace]
    public static class SceneManager
    {
        [BlackList]
        public delegate void OnQualityLevelChange(int val);
        
        [BlackList]
        public static SceneEntity current { get; private set; }
        internal static int currentSceneId { get; private set; }

        [BlackList]
        public static bool running
        {
            // False whenever no scene has been created yet.
            get { return current != null && current.runing; }
        }

        /// <summary>
        /// Listeners fire once, at the next CallSceneLoaded, and are then removed.
        /// </summary>
        private static readonly SimpleEvent onCompleteEvent = new SimpleEvent();
        
        static readonly List<IControlBlocker> prevShowTask = new List<IControlBlocker>();

        private static bool s_ready;
        [BlackList]
        public static bool ready { get{ return s_ready;} set {
            // The flag is mirrored into LogManager.ready on every set.
            s_ready = value;
            LogManager.ready = value;
        } }

        [BlackList]
        public static bool allStarterFinished { get; set; }

        [BlackList]
        public static SceneSpecialMode specialMode { get; private set; }

        [BlackList]
        public static OnQualityLevelChange onQualityLevelChange;

        private static int s_quality_level;
        
        [BlackList]
        public static int qualityLevel { 
            get { return s_quality_level; }
            set {
                // The callback fires only on an actual change, so setting 2 twice in a row
                // notifies once.
                if (s_quality_level != value) {
                    s_quality_level = value;
                    if (onQualityLevelChange != null) {
                        onQualityLevelChange(value);
                    }
                }
            }
        }
        
        [LuaNameSpace]
        public static void SetQualityLevel(int val)
        {
            qualityLevel = val;
        }

        [LuaNameSpace]
        public static void SetCameraZoom(float val)
        {
            // Clamped to the range 0.5 to 5, e.g. 0.3 becomes 0.5, 7 becomes 5 and 1.2 is kept.
            val = Mathf.Min(5.0f, Mathf.Max(0.5f, val));
            SceneCenter.cameraDistanceRatio = val;
        }

        [LuaNameSpace]
        public static SceneEntity ChangeScene(ISceneData data)
        {
            // State is reset before the new entity is built, so nothing run during InitData sees
            // the previous scene's ready flag, lockers or special mode.
            allStarterFinished = false;
            ready = false;
            prevShowTask.Clear();
            specialMode = SceneSpecialMode.None;
            PathGuideManager.Clear();

            // The old scene is not disposed here; it is only kept as the new entity's previous.
            var prev = current;
            current = new SceneEntity();
            current.InitData(data,prev);
            currentSceneId = current.placeId;

            var task = HostTaskManager.Peek<HostTask_GoScene>();
            // Only the task at the top of the host queue is checked, and it is finished only when
            // its destination equals the new place id.
            if (task!=null && task.dst == currentSceneId) {
                task.Accomplish();
                HostTaskManager.Remove(task);
            }

            var id = data.placeId;
            // Both branches store true, overwriting any false answer cached earlier from Lua.
            if (!sceneRecord.ContainsKey(id)) {
                sceneRecord.Add(id,true);
            } else {
                sceneRecord[id] = true;
            }
            /* 记录切换场景，特征： 先设置ready = false，然后加载场景。*/
            return current;
        }
        
        [BlackList]
        public static void AddListener(Action listener)
        {
            onCompleteEvent.AddListener(listener);
        }

        [BlackList]
        public static void CallSceneLoaded()
        {
            // Listeners run and are cleared before the Lua onSceneLoaded hook, and ready is set
            // last, so both still see ready as false.
            ensure_enviorment();
            onCompleteEvent.Invoke();
            onCompleteEvent.RemoveAllListeners();
            call_scene_loaded.Action();
            ready = true;
        }
        
        [BlackList]
        public static void CallSceneStart()
        {
            ensure_enviorment();
            if (call_scene_started != null) {
                call_scene_started.Action();
            }
        }

        private static void ensure_enviorment()
        {
            // Once bound, the table and its functions are reused until on_lua_clean drops them
            // before a Lua reload; a missing SceneManager table throws.
            if (s_bridge) {
                return;
            }
            if (!LuaManager.TryGet("SceneManager",out s_bridge)) {
                throw new Exception("SceneManager.lua lost");
            }
            
            LuaManager.GetBridge(s_bridge,"teleport",ref call_teleport);
            LuaManager.GetBridge(s_bridge,"hasEnterScene",ref has_enter_scene);
            LuaManager.GetBridge(s_bridge,"gotoScene",ref goto_scene);

            LuaManager.GetBridge(s_bridge,"onSceneLoaded",ref call_scene_loaded);
            LuaManager.GetBridge(s_bridge,"onSceneStarted",ref call_scene_started);
        }

        [BlackList]
        public static void Teleport(long id)
        {
            ensure_enviorment();
            // The teleport request is forwarded to Lua only while the scene is not ready.
            if (ready) {
                return;
            }
            if (call_teleport != null) {
                call_teleport.Action(id);
            }
        }
      
        [BlackList]
        public static bool HasEnterScene(int scene)
        {
            ensure_enviorment();
            bool record;
            // The cache answers first. A Lua answer is cached, but with no Lua hook the result is
            // false and nothing is cached, so the next call asks again.
            if (!sceneRecord.TryGetValue(scene,out record)) {
                if (has_enter_scene != null) {
                    record = has_enter_scene.Func<int, bool>(scene);
                    sceneRecord.Add(scene, record);
                }
            }
            return record;
        }
        
        [BlackList]
        public static void AddLocker(IControlBlocker task)
        {
            // Duplicate lockers are ignored, so each one counts once in GetLockerCount.
            if (prevShowTask.Contains(task))
            {
                return;
            }
            prevShowTask.Add(task);
            update_special_mode();
        }

        [BlackList]
        public static void RemoveLocker(IControlBlocker task)
        {
            // The mode is recomputed only when the locker was actually present.
            if (prevShowTask.Remove(task))
            {
                update_special_mode();
            }
        }

        private static void update_special_mode()
        {
            var mode = SceneSpecialMode.None;
            // Modes are combined with bitwise OR, so lockers with modes A and B give A|B, and no
            // lockers give None.
            for (var i = 0; i < prevShowTask.Count; ++i)
            {
                mode |= prevShowTask[i].sceneMode;
            }
            specialMode = mode;
        }

        [BlackList]
        public static void GotoScene(string place)
        {
            if (goto_scene != null) {
                goto_scene.Action(place);
            }
        }
        
        public static int GetLockerCount()
        {
            return prevShowTask.Count;
        }

        [LuaNameSpace]
        public static void ClearServerControlEntities()
        {
            // The array copy lets Dispose change the entity collection without breaking the loop.
            // The followed entity is kept even when the server controls it.
            foreach (var e in EntityManager.everyOne.ToArray()) {
                var complex = e as IComplexEntity;
                if (complex == null) continue;
                if (e == SceneCenter.followTarget) continue;
                if (!complex.serverControl) continue;
                complex.Dispose();
            }
        }

        [LuaNameSpace]
        public static void DisposeCurrent()
        {
            if (current == null) {
                return;
            }
            new SceneJob_DisposeCurrent().Execute();
        }
        public static void DisposeCurrent(LuaFunction call)
        {
            // With no scene, the Lua callback runs at once; otherwise it runs when the placeholder
            // scene reports Empty.
            if (current == null) {
                call?.Action();
                return;
            }
            new SceneJob_DisposeCurrent(call).Execute();
        }

        static SceneManager()
        {
            // This assignment fires onQualityLevelChange only if the starting level is not 0 and a
            // handler is already set. The -= before += keeps a single subscription to the reload
            // event.
            qualityLevel = QualitySettings.GetQualityLevel();
            LuaManager.onPreReload -= on_lua_clean;
            LuaManager.onPreReload += on_lua_clean;
        }

        private static void on_lua_clean()
        {
            // Dropping the table makes ensure_enviorment bind the reloaded script and refetch
            // every bridge function on next use.
            if (s_bridge) {
                s_bridge.Dispose();
            }
            s_bridge = null;
        }
        
        public static void Start()
        {}

        private static XLua.LuaFunction call_teleport = null;
        private static XLua.LuaFunction has_enter_scene = null;
        private static XLua.LuaFunction goto_scene = null;
        private static XLua.LuaFunction call_scene_loaded = null;
        private static XLua.LuaFunction call_scene_started = null;
        private static XLua.LuaTable s_bridge = null;

        /// <summary>
        /// Maps a place id to whether it was entered; it lives across scene changes.
        /// </summary>
        private static readonly Dictionary<int,bool> sceneRecord = new Dictionary<int, bool>();
    }
}
