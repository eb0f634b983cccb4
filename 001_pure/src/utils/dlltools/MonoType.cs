/*
 * Lua-exposed table of string keys for many kinds of data, from camera and navigation settings to
 * NPC functions and machine assets. Each key is a compile-time constant, so callers have the
 * literal baked in and only see a changed value after they are rebuilt. Every value here is
 * distinct and written in lower case with underscores; a new entry should keep both properties so
 * keys stay unique.
 */
using pure.lua;

namespace pure.utils.dlltools
{
    [LuaNameSpace]
    public static class MonoType {
        [LuaNameSpace] public const string CameraSetting = "camera_setting";
        [LuaNameSpace] public const string Navigator = "navigator";
        [LuaNameSpace] public const string Navmesh = "navmesh";
        [LuaNameSpace] public const string NavigatorTriUpdator = "nav_tri_updator";
        [LuaNameSpace] public const string PathWayPoint = "path_waypoint";
        [LuaNameSpace] public const string EventArea = "event_area";
        [LuaNameSpace] public const string RandomEventGroup = "random_event_group";
        [LuaNameSpace] public const string EscapeGroup = "escape_group";
        [LuaNameSpace] public const string CustomData = "custom_data";
        [LuaNameSpace] public const string LightmapBake = "lightmap_bake";
        [LuaNameSpace] public const string LocationData = "location_data";
        [LuaNameSpace] public const string PhysicData = "physic_data";
        [LuaNameSpace] public const string NpcInstance = "npc_instance";
        /// <summary>
        /// NpcAwaker and NpcPrefab, unlike the surrounding NPC keys, carry no LuaNameSpace
        /// attribute, so anything that gathers constants by that attribute skips them.
        /// </summary>
        public const string NpcAwaker = "npc_awaker";
        public const string NpcPrefab = "npc_prefab";
        [LuaNameSpace] public const string CurveData = "curve_data";
        [LuaNameSpace] public const string NpcGroup = "npc_group";
        [LuaNameSpace] public const string NpcLocation = "npc_location";
        [LuaNameSpace] public const string NpcRegion = "npc_region";
        /// <summary>
        /// The name and the value put the words in opposite order (instance_collection), so search
        /// for uses by the string as well as by the name.
        /// </summary>
        [LuaNameSpace] public const string CollectInstance = "instance_collection";
        [LuaNameSpace] public const string PlaceRoot = "place_root";
        [LuaNameSpace] public const string Plot = "plot";
        /// <summary>
        /// FbxBone also has no LuaNameSpace attribute.
        /// </summary>
        public const string FbxBone = "fbx_bone";
        [LuaNameSpace] public const string Teleport = "teleport";
        [LuaNameSpace] public const string Region = "region";
        [LuaNameSpace] public const string Station = "station";
        /// <summary>
        /// From NpcShop through NpcAchievement every value starts with npcfunc_, while the other
        /// NPC keys such as npc_instance or npc_data start with npc_. Keep that split when adding
        /// an NPC function key.
        /// </summary>
        [LuaNameSpace] public const string NpcShop = "npcfunc_shop";
        [LuaNameSpace] public const string NpcBet = "npcfunc_bet";
        /// <summary>
        /// npcfunc_building_define starts with all of npcfunc_building, so a prefix or StartsWith
        /// comparison would match both keys; only exact comparison keeps them apart.
        /// </summary>
        [LuaNameSpace] public const string NpcBuildingDef = "npcfunc_building_define";
        [LuaNameSpace] public const string NpcBuilding = "npcfunc_building";
        [LuaNameSpace] public const string NpcMagicBox = "npcfunc_magic_box";
        [LuaNameSpace] public const string NpcEventMerchandize = "npcfunc_event_merchandize";
        [LuaNameSpace] public const string NpcFieldEntrace = "npcfunc_field_entrance";
        [LuaNameSpace] public const string NpcRandomShop = "npcfunc_random_shop";
        [LuaNameSpace] public const string NpcExchangeShop = "npcfunc_exchange_shop";
        [LuaNameSpace] public const string NpcFengMoPane = "npcfunc_fengmopan";
        [LuaNameSpace] public const string NpcPanel = "npcfunc_panel";
        [LuaNameSpace] public const string NpcSell = "npcfunc_sell";
        [LuaNameSpace] public const string NpcGeneric = "npcfunc_generic";
        [LuaNameSpace] public const string NpcWash = "npcfunc_wash";
        [LuaNameSpace] public const string NpcMindpower = "npcfunc_mindpower";
        [LuaNameSpace] public const string NpcRepeatReward = "npcfunc_repeat_reward";
        [LuaNameSpace] public const string NpcToken = "npcfunc_token";
        [LuaNameSpace] public const string NpcEnhance = "npcfunc_enhance";
        [LuaNameSpace] public const string NpcRepair = "npcfunc_repair";
        [LuaNameSpace] public const string NpcBBWanted = "npcfunc_bbwanted";
        [LuaNameSpace] public const string NpcBBDeleage = "npcfunc_bbdelegate";
        [LuaNameSpace] public const string NpcResolve = "npcfunc_resolve";
        [LuaNameSpace] public const string NpcForge = "npcfunc_forge";
        [LuaNameSpace] public const string NpcAchievement = "npcfunc_achievement";
        /// <summary>
        /// These keys come in _data and _asset pairs: machine, scene act, personality and firefx.
        /// ServerMachineAsset adds a server_ prefix to the machine asset key.
        /// </summary>
        [LuaNameSpace] public const string MachineData = "machine_data";
        [LuaNameSpace] public const string MachineAsset = "machine_asset";
        [LuaNameSpace] public const string ServerMachineAsset = "server_machine_asset";
        [LuaNameSpace] public const string SceneActData = "scene_act_data";
        [LuaNameSpace] public const string SceneActAsset = "scene_act_asset";
        [LuaNameSpace] public const string PersonalityData = "personality_data";
        [LuaNameSpace] public const string PersonalityAsset = "personality_asset";
        [LuaNameSpace] public const string FireFxActData = "firefx_data";
        [LuaNameSpace] public const string FireFxActAsset = "firefx_asset";
        /// <summary>
        /// None of the constants from here to the end carries the LuaNameSpace attribute.
        /// </summary>
        public const string NpcData = "npc_data";
        public const string MountData = "mount_data";
        public const string DropData = "drop_data";
        public const string HostData = "host_data";
        public const string AirCylinder = "air_cylinder";
        public const string WorldBossArea = "world_boss_area";
        public const string NpcDialogData = "npc_dialog_data";
        public const string RebirthArea = "rebirth_area";
        public const string BlockBehavior = "block_behavior";
        public const string PlaceAutoModeSetting = "place_automode_setting";
    }
}
