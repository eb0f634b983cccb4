/*
 * Declares the sealed NPC function and data component types used by scenes. Classes deriving
 * directly from NpcFuncData only override funcType with a fixed integer, and some also override
 * useBody to return true. All funcType values in this file differ, so each such class maps to its
 * own code. The remaining classes are empty subclasses of their _Dll base types and add no
 * members.
 */
using game.mono.data.npc;
using pure.lua;
using UnityEngine;

namespace mono.data
{
    public sealed class NpcFuncBet : game.mono.data.npc.NpcFuncData
    {
        /// <summary>
        /// Uses a getter block instead of an arrow body, but like every override here it just
        /// returns a constant.
        /// </summary>
        public override int funcType { get => 10; }
    }

    /// <summary>
    /// Building, BuildingDef and the other _Dll-based function types declare nothing, so all of
    /// their behaviour comes from the base class.
    /// </summary>
    public sealed class NpcFuncBuilding:NpcFuncBuilding_Dll
    {
    }

    public sealed class NpcFuncBuildingDef : NpcFuncBuildingDef_Dll
    {
    }

    public sealed class NpcFuncDressRoomFashion : game.mono.data.npc.NpcFuncData
    {   
        public override int funcType => 18;
        /// <summary>
        /// Overrides useBody to true, as do the Helmet, Phantom, Wing, Enhance and PropPhantom
        /// classes; the other NpcFuncData subclasses here keep the base value.
        /// </summary>
        public override bool useBody => true;
    }

    public sealed class NpcFuncDressRoomHelmet : game.mono.data.npc.NpcFuncData
    {   
        public override int funcType => 16;
        public override bool useBody => true;
    }

    public sealed class NpcFuncDressRoomPhantom : game.mono.data.npc.NpcFuncData
    {   
        public override int funcType => 15;
        public override bool useBody => true;
    }

    public sealed class NpcFuncDressRoomWing : game.mono.data.npc.NpcFuncData
    {   
        public override int funcType => 17;
        public override bool useBody => true;
    }

    public sealed class NpcFuncEnhance : game.mono.data.npc.NpcFuncData
    {   
        public override int funcType => 5;
        public override bool useBody => true;
    }

    public sealed class NpcFuncEventMerchandize:NpcFuncEventMerchandize_Dll
    {
    }

    public sealed class NpcFuncExchangeShop : NpcFuncExchangeShop_Dll
    {
    }

    public sealed class NpcFuncFengMoPan : game.mono.data.npc.NpcFuncData
    {   
        public override int funcType => 2000;
    }

    public sealed class NpcFuncFieldEntrance: NpcFuncFieldEntrance_Dll
    {
        
    }

    public sealed class NpcFuncForge: NpcFuncForge_Dll
    {
        
    }

    public sealed class NpcFuncGeneric: NpcFuncGeneric_Dll
    {
        
    }

    public sealed class NpcFuncMagicBox : NpcFuncMagicBox_Dll
    {
    }

    public sealed class NpcFuncMindPower : game.mono.data.npc.NpcFuncData
    {   
        public override int funcType => 130;
    }

    public sealed class NpcFuncPanel:NpcFuncPanel_Dll
    {
    }

    public sealed class NpcFuncPropPhantom : game.mono.data.npc.NpcFuncData
    {   
        public override int funcType => 11;
        public override bool useBody => true;
    }

    public sealed class NpcFuncRandomShop: NpcFuncRandomShop_Dll
    {
    }

    public sealed class NpcFuncRepair : game.mono.data.npc.NpcFuncData
    {   
        public override int funcType => 2;
    }

    public sealed class NpcFuncRepeatReward : game.mono.data.npc.NpcFuncData
    {   
        public override int funcType => 110;
    }

    public sealed class NpcFuncResolve : game.mono.data.npc.NpcFuncData
    {   
        public override int funcType => 6;
    }

    public sealed class NpcFuncSell : game.mono.data.npc.NpcFuncData
    {   
        public override int funcType => 1;
    }

    public sealed class NpcFuncShop: NpcFuncShop_Dll
    {
        
    }

    public sealed class NpcFuncStation : NpcFuncStation_Dll
    {
        
    }

    public sealed class NpcFuncToken : game.mono.data.npc.NpcFuncData
    {   
        public override int funcType => 9;
    }

    public sealed class NpcFuncWash : game.mono.data.npc.NpcFuncData
    {   
        public override int funcType => 19;
    }

    /// <summary>
    /// A component type, distinct from the MonsterSync.NpcGroup struct of the same name.
    /// </summary>
    public sealed class NpcGroup:NpcGroup_Dll
    {
        
    }

    public sealed class NpcInstance : NpcInstance_Dll
    {
        
    }

    public sealed class NpcLocation: NpcLocation_Dll
    {
        
    }

    /// <summary>
    /// MonsterSync reads this component from an NPC instance to get the id that keys its map
    /// entity.
    /// </summary>
    public sealed class NpcPrefab: NpcPrefab_Dll
    {
        
    }

    public sealed class NpcTaunt:NpcTaunt_Dll
    {
    }

    /// <summary>
    /// The personality, scene-act and server-machine types derive from game.mono.ai bases, while
    /// PhysicData, PunchData and RebirthArea derive from game.mono.data ones.
    /// </summary>
    public sealed class PersonalityAsset : game.mono.ai.PersonalityAsset_Dll
    {
        
    }

    public sealed class PersonalityData : game.mono.ai.PersonalityData_Dll
    {
        
    }

    public sealed class PhysicData : game.mono.data.PhysicData_Dll
    {
        
    }

    public sealed class PunchData : game.mono.data.PunchData_Dll
    {
        
    }

    public sealed class RebirthArea : game.mono.data.RebirthArea_Dll
    {
        
    }

    public sealed class SceneActAsset : game.mono.ai.SceneActAsset_Dll
    {
        
    }

    public sealed class SceneActData : game.mono.ai.SceneActData_Dll
    {
        
    }

    /// <summary>
    /// The only type in this file not declared sealed, so it alone can be subclassed further.
    /// </summary>
    public class ServerMachineAsset : game.mono.ai.ServerMachineAsset_Dll
    {
        
    }


}
