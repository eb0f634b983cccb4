/*
 * Exposes NPC station use to scripts. Live stations register through Add and Remove, while
 * script-registered station ids are recorded separately. Use and enter requests find the station
 * by id and report failure to the script callback with false. Entering a station waits frame by
 * frame until a station with that id is present. The nearest-point query looks only at live
 * stations whose ids have been recorded.
 */
using XLua;
using UnityEngine;
using game.mono.data.npc;
using game.manager;
using game.ai.entity;
using pure.utils.debug;
using System.Collections;
using pure.lua;
using pure.utils.task;
using pure.utils.mathTools;
using game.scene;

namespace game.lua
{
    [LuaCallCSharp]
    public static class StationManager
    {
        /// <summary>
        /// Station components currently present; this set is emptied on each entity-manager clear.
        /// </summary>
        static readonly System.Collections.Generic.HashSet<NpcFuncStation_Dll>
            stationList = new System.Collections.Generic.HashSet<NpcFuncStation_Dll>();

        /// <summary>
        /// Ids recorded by scripts through Register. Unlike stationList, this set is never cleared
        /// here.
        /// </summary>
        static readonly System.Collections.Generic.HashSet<int> stationRecord = new System.Collections.Generic.HashSet<int>();

        [BlackList]
        public static bool HasStationRecord(int stationId) => stationRecord.Contains(stationId);

        [LuaNameSpace()]
        public static void Register(int stationId)
        {
            stationRecord.Add(stationId);
        }


        /// <summary>
        /// On failure, calls the callback with false if one is given, and returns false so the
        /// caller can stop.
        /// </summary>
        static bool assert(bool condition, LuaFunction call)
        {
            if (condition)
                return true;
            if (call != null)
                call.Action(false);
            return false;
        }

        static StationManager()
        {
            EntityManager.ClearCallback -= stationList.Clear;
            EntityManager.ClearCallback += stationList.Clear;
        }

        [LuaNameSpace()]
        public static void UseStation(long entityId, int stationId, LuaFunction callBack)
        {
            var entity = EntityManager.Find<IModelEntity>(entityId);
            if (!assert(entity != null, callBack))
                return;
            // GetStation also logs an error when the id is missing, before the callback receives
            // false.
            var station = GetStation(stationId);
            if (!assert(station, callBack))
                return;
            station.pass(entity, callBack);
        }

        [LuaNameSpace()]
        public static void EnterStation(long entityId, int stationId, LuaFunction callBack)
        {
            // Only the entity is checked up front; the station may appear later.
            var entity = EntityManager.Find<IModelEntity>(entityId);
            if (!assert(entity != null, callBack))
                return;
            CoroutineTask.StartCoroutine(enter_station(entity, stationId, callBack));
        }

        static IEnumerator enter_station(IModelEntity entiiy, int stationId, LuaFunction call)
        {
            while (true)
            {
                // Uses find rather than GetStation, so waiting for a station that has not yet
                // registered logs no errors. The coroutine keeps polling every frame until a
                // matching station appears.
                var station = find(stationId);
                if (station)
                {
                    station.enter(entiiy, call);
                    break;
                }

                yield return null;
            }
        }

        [LuaNameSpace()]
        public static Vector3 GetRandomPosition(int stationId)
        {
            var st = GetStation(stationId);
            if (st)
                return st.random_position();
            // Vector3.zero is returned for a missing station, after GetStation has logged the
            // error.
            return Vector3.zero;
        }

        [LuaNameSpace()]
        public static bool GetNearestPoint(long entityId, out Vector3 pos)
        {
            pos = Vector3.zero;
            var es = EntityManager.Find<IModelEntity>(entityId);
            if (es == null)
                return false;

            var target = es.position;
            var res = false;
            var dist = float.PositiveInfinity;
            // For each recorded live station, samples one random position and keeps the one with
            // the smallest squared distance to the entity. For example, candidates at squared
            // distances 25 and 9 give the second one. Results can differ between calls because the
            // points are random.
            foreach (var station in stationList)
            {
                if (HasStationRecord(station.stationId))
                {
                    res = true;
                    var tp = station.random_position();
                    var sqrDist = (tp - target).sqrMagnitude;
                    if (sqrDist < dist)
                    {
                        dist = sqrDist;
                        pos = tp;
                    }
                }
            }

            // False when the entity is missing or no recorded station is live; pos is then zero.
            return res;
        }

        static NpcFuncStation_Dll find(int id)
        {
            // A linear scan that returns the first station with this id in set enumeration order.
            foreach (var station in stationList)
            {
                if (station.stationId == id)
                    return station;
            }

            return null;
        }

        [LuaNameSpace()]
        public static NpcFuncStation_Dll GetStation(int id)
        {
            var st = find(id);
            if (st)
            {
                return st;
            }

            GlobalLogger.Error($"no station found at {id}");
            return null;
        }

        internal static void Remove(NpcFuncStation_Dll station)
        {
            stationList.Remove(station);
        }

        internal static void Add(NpcFuncStation_Dll station)
        {
            stationList.Add(station);
        }
    }
}
