/*
 * Contracts for bullets and for the controller that creates them. The controller is also a
 * behaviour-tree runner. It holds the attack data, the host, a preset target, time-scale push and
 * pop calls and hit counts, and it makes bullets from an emitter. Each bullet receives its
 * emitter, launcher, input and output through Init, is started by a separate Start call, and keeps
 * its own per-target hit counts and render modifiers. SightDebug picks how much sight debugging is
 * shown.
 */
using System;
using System.Collections.Generic;
using game.ai.entity;
using game.ai.machine.vo;
using game.physic;
using pure.behavior;
using pure.stateMachine;
using pure.ticker;
using pure.utils.timeScale;
using UnityEngine;

namespace game.ai.firefx
{
    /// <summary>
    /// 子弹控制者
    /// </summary>
    public interface IBullet : IBulletLauncher, IMovable, IRotatable, IComplexEntity, IScalable
    {
        bool playing { get; set; }

        bool stopped { get; set; }

        FireFxEnirorment enirorment { get; set; }

        Vector3 prevPosition { get; }

        bool isFlyBullet { get; set; }

        Vector3 groudPosition { get; set; }

        float delay { get; set; }

        TimeScaleType delayScaleType { get; set; }

        OrientMode orientMode { get; set; }

        Vector3 destinty { get; set; }

        bool visible { get; set; } //wether to show models

        new float radius { get; set; }

        int index { get; set; }

        int cntSibling { get; set; }

        int cntBounce { get; set; }

        IModelEntity target { get; set; }

        IFireFxControl controller { get; }

        IModelEntity host { get; }

        /// <summary>
        /// The bullet exposes both the current TimeScale and the AddTimeScale and PopTimeScale
        /// calls, so entries pushed here should be popped here as well.
        /// </summary>
        TimeScale timeScale { get; }

        TimeScaleType timeScaleType { get; }

        void AddTimeScale(TimeScaleData val);

        void PopTimeScale();

        List<IBulletRenderModifier> modifiers { get; }

        IDictionary<long, int> targetHit { get; } //key-> target.uuid, value-> qty

        void Init(BulletEmitBase emit, IBulletLauncher launcher, FireFxInput input, FireFxOutput output);

        void Start();
    }

    /// <summary>
    /// Receives the bullet together with a GameObject. IBullet.modifiers holds the list of these
    /// for a bullet.
    /// </summary>
    public interface IBulletRenderModifier
    {
        void Modify(IBullet b, GameObject go);
    }

    /// <summary>
    /// controller of fireFx fireAndHit etc.
    /// </summary>
    public interface IFireFxControl : IBTRunner, IDisposable
    {
        bool bulletUnlocked { get; set; }

        double startTime { get; set; }

        bool breakale { get; set; }

        int fxIndex { get; }

        int maxTargets { get; }

        float fireRangeMul { get; }

        TimeScale presetTimeScale { get; }

        IAttackSource fxSource { get; }

        AttackVO vo { get; }

        /// <summary>
        /// Returns the controller, so SetVO can be chained with other calls.
        /// </summary>
        IFireFxControl SetVO(AttackVO vo, int idx);

        IModelEntity host { get; }

        IModelEntity presetTarget { get; set; }

        /// <summary>
        /// Takes the current time, unlike presetTimeScale, which is a plain property.
        /// </summary>
        TimeScale GetTimeScale(double now);

        /// <summary>
        /// just for NpcTools to access bone
        /// </summary>
        FireFxEnirorment enirorment { get; }

        void AddTimeScale(TimeScaleData item);

        void PopTimeScale();

        long skill { get; }

        Vector3 targetPos { get; set; }

        /// <summary>
        /// Builds a bullet from the given emitter, which matches the emitter parameter of
        /// IBullet.Init.
        /// </summary>
        IBullet CreateBullet(BulletEmitBase emitter);

        IModelEntity[] potentialTargets { get; }

        int totalHitCount { get; } //hit qty进行了累计统计

        IDictionary<long, int> bulletBounceTargets { get; }

        IDictionary<long, int> targetHit { get; }

        bool isDisposed { get; } //delta DisposeHandler
    }

    /// <summary>
    /// Sight debug level; each member carries Description display text.
    /// </summary>
    public enum SightDebug
    {
        [System.ComponentModel.Description("无")]
        None = 0,

        [System.ComponentModel.Description("最后一个")]
        Single,

        [System.ComponentModel.Description("全部")]
        Continue
    }
}
