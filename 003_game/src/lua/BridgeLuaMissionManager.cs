/*
 * Static bridge between Lua mission scripts and game systems. Lua-callable members play plots and
 * episodes, open the mission description panel, change time scale, test regions and fire a change
 * event that C# listeners subscribe to. The BlackList members go the other way: they call
 * functions of the Lua module mission_center, which ensure_manager looks up once and caches in
 * static fields. The cached table is disposed and cleared before each Lua reload, so the next call
 * fetches it again.
 */
using System;
using System.Collections.Generic;
using pure.lua;
using pure.ticker;
using pure.utils.debug;
using pure.utils.events;
using game.ai.entity;
using game.manager;
using game.mediator;
using game.mono.data;
using game.mono.mono;
using UnityEngine;
using XLua;

namespace game.lua
{
    [LuaNameSpace]
    [LuaCallCSharp]
    public static class BridgeLuaMissionManager
    {
        static BridgeLuaMissionManager()
        {
            // Removing before adding leaves exactly one subscription, even if the handler was
            // already attached.
            LuaManager.onPreReload -= on_lua_clean_up;
            LuaManager.onPreReload += on_lua_clean_up;
        }

        private static void on_lua_clean_up()
        {
            s_bridge?.Dispose();
            s_bridge = null;
        }

        /// <summary>
        /// Ready only when SceneCenter.followTarget is a model entity that has a runtime
        /// controller.
        /// </summary>
        private static bool isReady =>
            SceneCenter.followTarget is IModelEntity e && e.runtimeController != null;

        [LuaNameSpace]
        public static void PauseTicker() => GameTicker.Pause();

        [LuaNameSpace]
        public static bool PlayPlot(int id,ILuaActionCallBack func)
        {
            // An unknown plot id logs a warning and returns false; a follow target that is not
            // ready also returns false, tested the same way as isReady.
            if (!Plot_Dll.TryGet(id, out var plot))
            {
                GlobalLogger.Warn($"no plot found at {id}");
                return false;
            }
            if (SceneCenter.followTarget is not IModelEntity e || e.runtimeController == null) return false;
            // The plot collection is attached on first use and reused after that, so successive
            // plots queue on the same entity.
            var plotList = e.GetAttach<PlotCollection>() ?? e.Attach(new PlotCollection());
            plotList.Enqueu(plot, func);
            return true;
        }


        [LuaNameSpace]
        public static bool StopPlot(int id) => Plot_Dll.QuickComplete(id);
        [LuaNameSpace]
        public static bool ProcessPlot(int id) => Plot_Dll.ProcessNext(id);
        [LuaNameSpace]
        public static bool PlayEpisode(IEpisode src)
        {
            // The runner is started at once and true is always returned.
            new Runner_Episode(src).Start();
            return true;
        }

        [LuaNameSpace]
        public static bool PrintDesc(string message)
        {
            if (!isReady) return false;
            PanelManager.Open("MissionDescPanel_Scene",message);
            return true;
        }

        [LuaNameSpace]
        public static void InvokeChange() => changeEvent.Invoke();

        /// <summary>
        /// Shared by InvokeChange, AddListener and RemoveListener, so a Lua call reaches every C#
        /// listener added here.
        /// </summary>
        private static SimpleEvent changeEvent = new SimpleEvent();

        [BlackList]
        public static void AddListener(Action listener) => changeEvent.AddListener(listener);

        [BlackList]
        public static void RemoveListener(Action listener) => changeEvent.RemoveListener(listener);
        
        [LuaNameSpace]
        public static void SetTimeScale(float scale,float duration) => new Runner_TimeScale(scale,duration).Start();

        /// <summary>
        /// Returns false when the entity is unknown, the region is missing or it has no area;
        /// otherwise the area's range test decides.
        /// </summary>
        [LuaNameSpace]
        public static bool InRegion(long id,long regionId)
        {
            var e = EntityManager.Find<IModelEntity>(id);
            if (e == null) return false;
            return Region_Dll.TryGetRegionOut(regionId, out var r) && r.area && r.area.InRange(e);
        }

        [LuaNameSpace]
        public static void CallRandomEventGroup() => RandomEventGroup_Dll.Execute();




        private static XLua.LuaFunction has_mission,entity_has_mission,test_mission,print_mission,quick_mission;
        private static XLua.LuaFunction get_mission_list;
        private static XLua.LuaTable s_bridge;

        private static void ensure_manager()
        {
            // Returns at once once the table is cached, so the function lookups below happen once
            // per load of the Lua module.
            if (s_bridge) return;
            // A missing module throws instead of returning, so every caller below passes that
            // exception on.
            if (!LuaManager.TryGet("mission_center", out s_bridge)) throw new Exception("mission_center.lua lost");
            LuaManager.GetBridge(s_bridge, "hasMission", ref has_mission);
            LuaManager.GetBridge(s_bridge, "entityHasMission", ref entity_has_mission);
            LuaManager.GetBridge(s_bridge, "testMission", ref test_mission);
            LuaManager.GetBridge(s_bridge, "printMission", ref print_mission);
            LuaManager.GetBridge(s_bridge, "quick", ref quick_mission);
            LuaManager.GetBridge(s_bridge, "getMissionList", ref get_mission_list);
        }

        [BlackList]
        public static bool HasMission(int missionTypeId,int missionStatus)
        {
            ensure_manager();
            // If the Lua function is missing, the query returns false instead of throwing.
            return has_mission != null && has_mission.Func<int, int, bool>(missionTypeId, missionStatus);
        }
        [BlackList]
        public static bool EntityHasMission(long entityId,int missionTypeId)
        {
            ensure_manager();
            return entity_has_mission != null && entity_has_mission.Func<long, int, bool>(entityId,missionTypeId);
        }

        [BlackList]
        public static void TestMission(int missionTypeId)
        {
            // These calls do nothing outside play mode; in play mode they call the cached
            // functions directly.
            if(!Application.isPlaying) return;
            ensure_manager();
            test_mission.Action(missionTypeId);
        }

        [BlackList]
        public static void PrintMission(int missionId)
        {
            if(!Application.isPlaying) return;
            ensure_manager();
            print_mission.Action(missionId);
        }

        [BlackList]
        public static void Quick(int missionId)
        {
            if(!Application.isPlaying) return;
            ensure_manager();
            quick_mission.Action(missionId);
        }

        [BlackList]
        public static void GetMissionList(ICollection<int> ids,MissionStatus status)
        {
            if (!Application.isPlaying) return;
            ensure_manager();
            // Lua tables are 1-based, so indices run from 1 to Length; a three-entry table adds
            // entries 1, 2 and 3. ids is cleared only after the Lua call has returned.
            var tb = get_mission_list.Func<int, LuaTable>((int)status);
            ids.Clear();
            for (int i = 1; i <= tb.Length; i++)
            {
                ids.Add(tb.Get<int,int>(i));
            }
        }
    }
}
