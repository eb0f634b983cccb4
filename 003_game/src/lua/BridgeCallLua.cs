/*
 * Gives C# gameplay code typed entry points into the Lua table named BridgeCallLua, and gives Lua
 * a way to count or list entities near a given one. Every public method of BridgeCallLua first
 * calls ensure_manager. On first use, and again after a Lua reload clears s_bridge, that method
 * looks up the table and caches each of its functions in a static field. The public method then
 * forwards entity ids and plain values to the matching function. BridgeCallSearch runs the other
 * way: scripts call it, and it runs a sight search around an entity and filters the hits by entity
 * type, NPC type, state and relation. Both classes hold only static state, so every caller shares
 * the same cached functions.
 */
using System;
using UnityEngine;
using XLua;
using game.ai.entity;
using game.ai.personality;
using pure.lua;
using pure.utils.memory;
using game.mono.range;
using game.mono.data;
using game.manager;

namespace game.lua
{
    /// <summary>
    /// 逻辑层调用Lua的桥接类
    /// </summary>
    public static class BridgeCallLua
    {
        /// <summary>
        /// Cached script functions, each assigned by ensure_manager from the bridge table under its
        /// script-side name.
        /// </summary>
        private static LuaFunction create_npc;
        private static LuaFunction get_monstertype;
        private static LuaFunction summon_npc;
        private static LuaFunction set_summon_host;
        private static LuaFunction dispose;
        private static LuaFunction talk_npc;
        private static LuaFunction pick_drop;
        private static LuaFunction rebirth;
        private static LuaFunction surround_npc;
        private static LuaFunction set_focus;
        private static LuaFunction enter_region;
        private static LuaFunction open_drop_box;
        private static LuaFunction call_npc_func;
        private static LuaFunction make_interactive_drop;
        private static LuaFunction get_thing;
        private static LuaFunction set_batch_property;
        private static LuaFunction activate_station;
        private static LuaFunction save_record;
        private static LuaFunction call_collect, call_pathfinish;
        private static LuaFunction change_action_mode;
        private static LuaFunction part_off;
        private static LuaFunction activate_mission;
        private static LuaFunction random_teleport;
        private static LuaFunction check_module;
        private static LuaFunction check_bet_pick;
        private static LuaFunction get_func;
        private static LuaFunction get_property;
        private static LuaFunction get_pick_range_add;
        private static LuaFunction get_system_time;
        private static LuaFunction set_opmode;
        /// <summary>
        /// Bridge table reference; while it is held, ensure_manager skips all lookups, so the
        /// function fields are only rebound after a reload clears it.
        /// </summary>
        private static LuaTable s_bridge;

        /// <summary>
        /// Subscribes on_lua_clean to the pre-reload event; removing the handler first means it is
        /// attached no more than once.
        /// </summary>
        static BridgeCallLua()
        {
            LuaManager.onPreReload -= on_lua_clean;
            LuaManager.onPreReload += on_lua_clean;
        }

        /// <summary>
        /// Clears only the table reference; the cached function fields keep their old values until
        /// the next ensure_manager call fetches every one of them again.
        /// </summary>
        private static void on_lua_clean()
        {
            s_bridge = null;
        }

        /// <summary>
        /// Lazily binds all script functions. It returns at once while s_bridge is held; otherwise
        /// it fetches the BridgeCallLua table, throwing if the table is absent, and refreshes each
        /// cached function by name. Every public method relies on this running first.
        /// </summary>
        private static void ensure_manager()
        {
            if (s_bridge)
                return;

            if (!LuaManager.TryGet("BridgeCallLua", out s_bridge))
                throw new Exception("BridgeCallLua lost");

            LuaManager.GetBridge(s_bridge, "createNpc", ref create_npc);
            LuaManager.GetBridge(s_bridge, "getMonsterType", ref get_monstertype);
            LuaManager.GetBridge(s_bridge, "summonNpc", ref summon_npc);
            LuaManager.GetBridge(s_bridge, "setSummonHost", ref set_summon_host);
            LuaManager.GetBridge(s_bridge, "dispose", ref dispose);
            LuaManager.GetBridge(s_bridge, "talkNpc", ref talk_npc);
            LuaManager.GetBridge(s_bridge, "collect", ref call_collect);
            LuaManager.GetBridge(s_bridge, "pathFinish", ref call_pathfinish);
            LuaManager.GetBridge(s_bridge, "pickDrop", ref pick_drop);
            LuaManager.GetBridge(s_bridge, "rebirth", ref rebirth);
            LuaManager.GetBridge(s_bridge, "surroundNpc", ref surround_npc);
            LuaManager.GetBridge(s_bridge, "setFocus", ref set_focus);
            LuaManager.GetBridge(s_bridge, "enterRegion", ref enter_region);
            LuaManager.GetBridge(s_bridge, "openDropBox", ref open_drop_box);
            LuaManager.GetBridge(s_bridge, "callNpcFunc", ref call_npc_func);
            LuaManager.GetBridge(s_bridge, "makeInteactiveDrop", ref make_interactive_drop);
            LuaManager.GetBridge(s_bridge, "activateStation", ref activate_station);
            LuaManager.GetBridge(s_bridge, "changeActionMode", ref change_action_mode);
            LuaManager.GetBridge(s_bridge, "partOff", ref part_off);
            LuaManager.GetBridge(s_bridge, "activateMission", ref activate_mission);
            LuaManager.GetBridge(s_bridge, "randomTeleport", ref random_teleport);
            LuaManager.GetBridge(s_bridge, "getPickRangeAdd", ref get_pick_range_add);
            LuaManager.GetBridge(s_bridge, "setOpMode", ref set_opmode);
            LuaManager.GetBridge(s_bridge, "get", ref get_func);
            LuaManager.GetBridge(s_bridge, "getProperty", ref get_property);
            // 物件获取属性
            LuaManager.GetBridge(s_bridge, "getThing", ref get_thing);
            // 批量修改地图实体属性
            LuaManager.GetBridge(s_bridge, "setBatchProperties", ref set_batch_property);
            LuaManager.GetBridge(s_bridge, "saveRecord", ref save_record);
            LuaManager.GetBridge(s_bridge, "checkModule", ref check_module);
            LuaManager.GetBridge(s_bridge, "checkBetPick", ref check_bet_pick);
            LuaManager.GetBridge(s_bridge, "getSystemTime", ref get_system_time);
        }

        /// <summary>
        /// Passes the type id and entity id to the script; a false result is only logged and is not
        /// reported to the caller.
        /// </summary>
        public static void CreateNpc(int typeId, IModelEntity entity)
        {
            ensure_manager();
            if (!create_npc.Func<int, long, bool>(typeId, entity.id))
            {
                Debug.LogError($"Npc {entity.name}.id == {entity.id} Create Error");
            }
        }

        /// <summary>
        /// Maps the script's index onto MonsterType with -1 treated as index 0: a script result of
        /// -1 gives (MonsterType)0, while a result of 3 gives (MonsterType)3.
        /// </summary>
        public static MonsterType GetMonsterType(IModelEntity entity)
        {
            ensure_manager();
            var idx = get_monstertype.Func<long, int>(entity.id);
            if (idx == -1)
                idx = 0;
            return (MonsterType)idx;
        }

        /// <summary>
        /// A null summoner is sent as id -1, so the script receives -1 rather than a missing
        /// argument.
        /// </summary>
        public static void SummonNpc(int typeId, IModelEntity entity, IModelEntity byWhom, NpcPropertyUnit[] properties)
        {
            ensure_manager();
            var byId = byWhom != null ? byWhom.id : -1;
            summon_npc.Action<int, long, long, NpcPropertyUnit[]>(typeId, entity.id, byId, properties);
        }

        /// <summary>
        /// A null host is sent as -1, the same convention SummonNpc uses for a missing summoner.
        /// </summary>
        public static void SetSummonHost(IModelEntity entity, IModelEntity host)
        {
            ensure_manager();
            set_summon_host.Action(entity.id, host != null ? host.id : -1);
        }

        /// <summary>
        /// Private overload that sends the raw id; outside code goes through the entity overload
        /// below.
        /// </summary>
        private static void Dispose(long id)
        {
            ensure_manager();
            dispose.Action(id);
        }

        /// <summary>
        /// Forwards only while isDisposed is false, so an entity already flagged disposed is not
        /// sent to the script again.
        /// </summary>
        public static void Dispose(IModelEntity en)
        {
            if (!en.isDisposed)
                Dispose(en.id);
        }

        /// <summary>
        /// Reads a value by numeric key through the script's get function, converted to T. When
        /// get_func is null the caller receives default(T), for example 0 for int or null for a
        /// reference type.
        /// </summary>
        public static T GetSceneObjectData<T>(long entityId, int id)
        {
            ensure_manager();
            return get_func == null ? default(T) : get_func.Func<long, int, T>(entityId, id);
        }

        /// <summary>
        /// Returns 0 without calling when get_property is null, so callers cannot tell an unbound
        /// function from a property whose value is zero.
        /// </summary>
        public static float GetProperty(long entityId, int propertyId)
        {
            ensure_manager();
            return get_property == null ? 0 : get_property.Func<long, int, float>(entityId, propertyId);
        }

        /// <summary>
        /// String-keyed variant of the numeric overload above, using the same get function and the
        /// same default(T) fallback.
        /// </summary>
        public static T GetSceneObjectData<T>(long entityId, string key)
        {
            ensure_manager();
            return get_func == null ? default(T) : get_func.Func<long, string, T>(entityId, key);
        }

        public static void TalkNpc(long npcId)
        {
            ensure_manager();
            talk_npc.Action(npcId);
        }

        public static void Collect(long npcId)
        {
            ensure_manager();
            call_collect.Action(npcId);
        }

        public static void PathFinish(long npcId, int pathId)
        {
            ensure_manager();
            call_pathfinish.Action(npcId, pathId);
        }

        public static void PickDrop(long pickerId, long dropId)
        {
            ensure_manager();
            pick_drop.Action(pickerId, dropId);
        }

        public static void SurroundNpc(long npcId, int entityType)
        {
            ensure_manager();
            surround_npc.Action(npcId, entityType);
        }

        public static void SetFocus(long npcId, int entityType)
        {
            ensure_manager();
            set_focus.Action(npcId, entityType);
        }

        public static void SetOpMode(long id, int mode)
        {
            ensure_manager();
            set_opmode.Action(id, mode);
        }

        /// <summary>
        /// A null image name is replaced with string.Empty so the script always receives a string
        /// argument.
        /// </summary>
        public static void EnterRegion(long region, string img)
        {
            ensure_manager();
            if (img == null) img = string.Empty;
            enter_region.Action(region, img);
        }
        public static void ActivateStation(int stationId)
        {
            ensure_manager();
            activate_station.Action(stationId);
        }

        public static void Rebirth(long npcId)
        {
            ensure_manager();
            rebirth.Action(npcId);
        }

        public static void OpenDropBox(IModelEntity npc)
        {
            ensure_manager();
            open_drop_box.Action(npc.id);
        }

        /// <summary>
        /// The callback is handed to the script as is; whether and when it is invoked with its bool
        /// is decided on the Lua side.
        /// </summary>
        public static void CallNpcFunc(IModelEntity npc, Action<bool> callback)
        {
            ensure_manager();
            call_npc_func.Action(npc.id, callback);
        }

        public static void MakeInteractiveDrop(IModelEntity npc, int lootId)
        {
            ensure_manager();
            make_interactive_drop.Action(npc.id, lootId);
        }

        /// <summary>
        /// Returns 0 when get_thing is null; otherwise returns the script's float for the given
        /// source name and id.
        /// </summary>
        public static float GetThing(string source, int sourceId)
        {
            ensure_manager();
            return get_thing == null ? 0 : get_thing.Func<string, int, float>(source, sourceId);
        }

        /// <summary>
        /// Does nothing when set_batch_property is null; otherwise the LuaTable is passed through
        /// as the second argument.
        /// </summary>
        public static void SetBatchProperties(long entityId, LuaTable datas)
        {
            ensure_manager();
            if (set_batch_property != null)
                set_batch_property.Action(entityId, datas);
        }

        public static void SaveRecord()
        {
            ensure_manager();
            if (save_record != null)
                save_record.Action();
        }

        /// <summary>
        /// Both action modes are sent as their integer values, previous first, so the script sees
        /// the change from prev to mode.
        /// </summary>
        public static void ChangeActionMode(long id, ActionMode prev, ActionMode mode)
        {
            ensure_manager();
            if (change_action_mode != null)
                change_action_mode.Action(id, (int)prev, (int)mode);
        }

        /// <summary>
        /// Returns false both when the script reports failure and when part_off is null.
        /// </summary>
        public static bool PartOff(long id, string part)
        {
            ensure_manager();
            if (part_off == null)
                return false;
            return part_off.Func<long, string, bool>(id, part);
        }

        public static void ActivateMission(int missionId)
        {
            ensure_manager();
            if (activate_mission != null)
                activate_mission.Action(missionId);
        }

        public static void RandomTeleport(long npcId, int moduleId)
        {
            ensure_manager();
            if (random_teleport != null)
                random_teleport.Action(npcId, moduleId);
        }

        /// <summary>
        /// Same false fallback as PartOff when check_bet_pick is null.
        /// </summary>
        public static bool CheckBetPick(long entityId, long dropId)
        {
            ensure_manager();
            if (check_bet_pick == null)
                return false;
            return check_bet_pick.Func<long, long, bool>(entityId, dropId);
        }

        /// <summary>
        /// Returns false when check_module is null, which reads the same as a negative answer from
        /// the script.
        /// </summary>
        public static bool CheckModule(int moduleId)
        {
            ensure_manager();
            if (check_module == null)
                return false;
            return check_module.Func<int, bool>(moduleId);
        }

        /// <summary>
        /// Passes the base range to the script and returns its float result, or 0 when
        /// get_pick_range_add is null.
        /// </summary>
        public static float GetPickRangeAdd(long entityId, int property, float range)
        {
            ensure_manager();
            return get_pick_range_add == null ? 0 : get_pick_range_add.Func<long, int, float, float>(entityId, property, range);
        }

        public static double GetSystemTime()
        {
            ensure_manager();
            return get_system_time.Func<double>();
        }
    }

    /// <summary>
    /// Marked with LuaCallCSharp for xLua, so scripts call these methods directly; ids and enum
    /// values arrive as plain numbers and are cast back here.
    /// </summary>
    [LuaNameSpace, LuaCallCSharp]
    public static class BridgeCallSearch
    {
        /// <summary>
        /// Shorthand that fixes work to 1, which the full overload casts to SightWork.
        /// </summary>
        [LuaNameSpace]
        public static int CountSurround(long id, SightData sight, int relation, int entityType, int npcType)
        {
            return CountSurround(id, sight, relation, entityType, npcType, 1);
        }

        /// <summary>
        /// Counts the entities that the sight search finds around entity id and that match the
        /// type, NPC-type and relation masks. It returns 0 if the entity cannot be found. The
        /// pooled list is released when the method exits, through the using declaration.
        /// </summary>
        [LuaNameSpace]
        public static int CountSurround(long id, SightData sight, int relation, int entityType, int npcType, int work)
        {
            var en = EntityManager.Find<IModelEntity>(id);
            if (en == null)
            {
                return 0;
            }
            using var _ = ClassPool<IModelEntity>.AllocRecycleListVO(out var list);
            // The search is centred on the found entity's agent and aoi with a fixed searchRange
            // of 5; work selects the caller's SightWork mode.
            var search = new SightSearch()
            {
                agent = SightAgent.Agent(en),
                aoi = en.aoi,
                searchRange = 5,
                work = (SightWork)work
            };
            sight.GetInsight(search, list);
            var type = (EntityType)entityType;
            var npcFlag = (NpcType)npcType;
            var rel = (Relation)relation;
            int n = 0;
            for (int i = 0; i < list.Count; i++)
            {
                var t = list[i];
                // Entity types are bit flags: a hit counts only if its type shares a bit with the
                // requested mask and it also passes is_validate.
                if ((t.entityType & type) != 0 && is_validate(t, en, rel))
                {
                    // The NPC-type mask applies only to NPCs. A hit with no Npc bit counts without
                    // any npcType check, while an NPC also needs its npcType to share a bit with
                    // npcFlag.
                    if ((t.entityType & EntityType.Npc) == 0 || (t.npcType & npcFlag) != 0)
                        ++n;
                }
            }
            return n;
        }

        /// <summary>
        /// Rejects targets that are inactive, invisible, or in the Back, Plot or Execute action
        /// mode. It then accepts a target only when the host's relation mask toward it shares a bit
        /// with the requested relation.
        /// </summary>
        static bool is_validate(IModelEntity t, IModelEntity host, Relation relation)
        {
            if (!t.active)
                return false;
            if (!t.visible)
                return false;
            if (t.mode == ActionMode.Back)
                return false;
            if (t.mode == ActionMode.Plot)
                return false;
            if (t.mode == ActionMode.Execute)
                return false;

            var mask = host.GetRelationTo(t);
            return ((relation & mask) != 0);
        }

        /// <summary>
        /// Lists matching entity ids nearest-first in a Lua array. It returns null when the
        /// searching entity cannot be found and an empty table when nothing matches. Filtering is
        /// the same as in CountSurround.
        /// </summary>
        [LuaNameSpace]
        public static LuaTable SearchTargets(long id, SightData sight, int entityType,
                                             int npcType, int relation, int work)
        {
            var en = EntityManager.Find<IModelEntity>(id);
            if (en == null)
            {
                return null;
            }
            using var _ = ClassPool<IModelEntity>.AllocRecycleListVO(out var list);
            var search = new SightSearch()
            {
                agent = SightAgent.Agent(en),
                aoi = en.aoi,
                searchRange = 5,
                work = (SightWork)work
            };
            sight.GetInsight(search, list);
            var type = (EntityType)entityType;
            var npcFlag = (NpcType)npcType;
            var rel = (Relation)relation;
            var ret = LuaManager.NewTable();
            // Sorting is skipped for zero or one hit; the comparator orders hits by their distance
            // to the searching entity, nearest first.
            if (list.Count > 1)
            {
                list.Sort(delegate (IModelEntity a, IModelEntity b)
                {
                    return a.DistanceTo(en).CompareTo(b.DistanceTo(en));
                });
            }
            // Lua arrays are 1-based, so the first matching id is stored at index 1, the second at
            // index 2, and so on.
            int n = 1;
            for (int i = 0; i < list.Count; i++)
            {
                var t = list[i];
                if ((t.entityType & type) != 0 && is_validate(t, en, rel))
                {
                    if ((t.entityType & EntityType.Npc) == 0 || (t.npcType & npcFlag) != 0)
                        ret.Set(n++, t.id);
                }
            }
            return ret;
        }
    }
}
