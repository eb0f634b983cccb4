/*
 * Enumerations and one small struct shared by the entity code. Several carry [Flags] with
 * power-of-two values, so members combine with bitwise OR, and some carry the LuaNameSpace
 * attribute.
 */
using System;
using System.ComponentModel;
using pure.lua;

namespace game.ai.entity
{
    [LuaNameSpace]
    public enum ActivateMode
    {
        Client,
        Server,
    }

    public enum BoneBundleMode
    {
        None,
        Transform,
        Position,
        Billboard,
        RotateFree,
        Pursuit,
    }

    /// <summary>
    /// Holds the frame number that IChildRenderer.Tick receives by ref.
    /// </summary>
    public struct ChildContext
    {
        public int frame;
    }

    /// <summary>
    /// Bits combine, e.g. Collider | AnimatorSync is 5.
    /// </summary>
    [Flags]
    public enum ChildRendererSetting
    {
        Collider = 1,
        InstantLoad = 2,
        AnimatorSync = 4,
    }

    public enum ChildRendererType
    {
        Simple,
        Combine,
        Mount,
    }

    [LuaNameSpace]
    public enum DetectMode
    {
        Normal,
        AllEnemy,
    }

    public enum DropCheckMode
    {
        Default,
        Auto,
        SelfOnly,
    }

    /// <summary>
    /// Focus | Select is 3, so one value can carry both states.
    /// </summary>
    [Flags]
    public enum EntitySelectMode
    {
        Focus = 1,
        Select = 2,
    }

    /// <summary>
    /// Each kind is its own bit, e.g. Player | Npc is 6, so a single int can select several entity
    /// kinds.
    /// </summary>
    [Flags]
    [LuaNameSpace]
    public enum EntityType
    {
        Host = 1,
        Player = 2,
        Npc = 4,
        Drop = 8,
        Teleport = 16,
        Bullet = 32,
        Region = 64,
        NpcRegion = 128,
        Temp = 256,
        EMapIcon = 512,
    }

    public enum EventType
    {
        MouseEvent,
        TargetEvent,
    }

    public enum Gender
    {
        /// <summary>
        /// Description attributes attach display text to each Gender member.
        /// </summary>
        [Description("男性")]
        Male,
        [Description("女性")]
        Female,
    }

    public enum HitInfoType
    {
        Hit,
        Dnf,
        Punch,
    }

    public enum HitPhase
    {
        OnSearch,
        OnBeforeHit,
        OnDamage,
    }

    /// <summary>
    /// Sources combine as bits, e.g. Hit | Fly is 5.
    /// </summary>
    [Flags]
    public enum HitSource
    {
        Hit = 1,
        Move = 2,
        Fly = 4,
        Rebound = 8,
    }
}
