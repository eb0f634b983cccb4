/*
 * Declares the contracts that tie a model entity to its parts: renderers, child renderers and
 * bones, the physic and data auxiliaries, input and output, hits, drops and labels. Many are small
 * modifier hooks whose Modify method takes the entity and a value by ref, so an implementation
 * changes the caller's value in place instead of returning a new one. IModelEntity gathers the
 * per-entity collections and auxiliaries, and through its base interfaces it also ticks, moves,
 * rotates, scales and can be disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XLua;
using pure.stateMachine;
using pure.ticker;
using pure.utils.events;
using pure.utils.input;
using pure.utils.color;
using pure.utils.mathTools;
using pure.scene.asset;
using game.cam;
using game.mono.data;
using game.mono.data.npc;
using game.ai.entity.handler.punch;
using game.ai.firefx;
using game.ai.machine.vo;
using game.ai.client;
using game.physic;

namespace game.ai.entity
{
    public interface IAnimSpeedModifier
    {
        /// <summary>
        /// The speed arrives by ref, so the implementation writes the adjusted value straight back
        /// into the caller's variable.
        /// </summary>
        void Modify(IModelEntity self, ref float value);
    }

    public interface IAnimable : IEntity, ITicker, IDisposable
    {
        /// <summary>
        /// Exposes animation data for an entity that also ticks and can be disposed, through the
        /// inherited interfaces.
        /// </summary>
        AnimCollection animCollection { get; }
    }

    public interface IAnimatorController
    {
        /// <summary>
        /// One method serves every parameter kind: the hash picks the parameter, the type says how
        /// it is set, and the value always travels as a float.
        /// </summary>
        void SetValue(int hash, AnimatorControllerParameterType type, float val);
        bool active { get; }
        float speed { get; set; }
    }

    public interface IAuxBuff : IAuxiliary
    {
        long buffId { get; }
        void ExpendTime(double due);
    }

    public interface IAuxIO : IAuxInternalTick, IAuxiliary, ITicker
    {
        ICameraOperator cameraOperator { get; }
        IModelEntity entity { get; }
        Vector3 cameraPosition { get; }
        Quaternion cameraRotate { get; }
        TickerHeap heap { get; }
        void Flush();
    }

    public interface IAuxPhysic : IAuxiliary
    {
        float orientInterpolate { get; set; }
        int orientIntepolateLockCount { get; set; }
        float weight { get; set; }
        float collideLevel { get; set; }
        Animator animator { get; }
        HitAnimationTime hitTime { get; }
        IPunchSetting punch { get; }
        IList<CollideWall> cylinders { get; }
        void ChangeModel(GameObject o);
        /// <summary>
        /// Two Try-style lookups: one for a given ActionMode and one without a mode; each returns
        /// whether a SpeedData was produced through the out argument.
        /// </summary>
        bool TryGetSpeed(ActionMode mode, out SpeedData speed);
        bool TryGetSpeed(out SpeedData speed);
    }

    public interface IAux_Data : IAux_Relation, IAuxiliary
    {
        /// <summary>
        /// Set and get a time stored per ActionMode, kept as a double.
        /// </summary>
        void SetModeTime(ActionMode mode, double time);
        double GetModeTime(ActionMode mode);
        int careerId { get; }
        bool active { get; }
        bool canPush { get; }
        bool canHitFly { get; }
        bool showBloodFly { get; }
        HitMode hitMode { get; }
        float dieAwayPossibility { get; }
        AssistData assist { get; }
        int pathFindLoopAdd { get; }
        void EnterAttack();
    }

    /// <summary>
    /// Adds the NPC instance and its id to the general entity data.
    /// </summary>
    public interface IAux_NpcData : IAux_Data, IAux_Relation, IAuxiliary
    {
        void SetNpcInfo(NpcInstance_Dll npc);
        int npcId { get; }
    }

    public interface IAux_Relation
    {
        /// <summary>
        /// The name GetRalationTo is used as it stands; it differs from IModelEntity.GetRelationTo.
        /// </summary>
        Relation GetRalationTo(IModelEntity target);
    }

    public interface IBoneCollection
    {
        /// <summary>
        /// Try-style lookup of a bone slot by integer key; the bool says whether the slot was
        /// found.
        /// </summary>
        bool TryGet(int bone, out BoneSlot s);
    }

    public interface IBoneLinker
    {
        void Sync(IBoneCollection bc);
    }

    /// <summary>
    /// A renderer attached under a ComplexRenderer: Enter receives the parent, Tick is driven with
    /// a shared context, and Exit releases it. The model, prefab, bone lookup and position are
    /// reachable per child.
    /// </summary>
    public interface IChildRenderer : IRenderable
    {
        void GetMaterials(List<Material> to);
        string name { get; }
        int namehash { get; }
        int index { get; set; }
        bool isPhysic { get; set; }
        bool onRoot { get; }
        ChildRendererSetting setting { get; }
        GameObject model { get; }
        GameObject prefab { get; }
        bool isOff { get; }
        bool updateLocked { get; set; }
        bool stopSupport { get; }
        void Enter(ComplexRenderer parent);
        /// <summary>
        /// The context struct is passed by ref, so the frame value is read without copying the
        /// struct on each call.
        /// </summary>
        void Tick(ref ChildContext ctx);
        void LinkBone();
        bool SupportBone(string bone);
        FbxBone_Dll FindBone(string bone);
        Vector3 GetPosition();
        void SetPosition(Vector3 val);
        bool IsRendering();
        void Exit();
    }

    public interface IColorModifier
    {
        /// <summary>
        /// Both the color and an integer add value are passed by ref, so one implementation can
        /// change either or both.
        /// </summary>
        void Modify(IModelEntity self, ref Color value, ref int add);
    }

    public interface IControlModeModifier
    {
        /// <summary>
        /// Two BuffControlMode values, value and xor, are passed by ref; an implementation may
        /// change either.
        /// </summary>
        void Modify(IModelEntity self, ref BuffControlMode value, ref BuffControlMode xor);
    }

    public interface IDestinySource
    {
        Vector3 Calculate();
    }

    public interface IDropCurve
    {
        /// <summary>
        /// Returns an IEnumerator, so a drop can run as a Unity coroutine and last across frames.
        /// </summary>
        IEnumerator Drop(IModelEntity en, IDropData s);
    }

    /// <summary>
    /// XLua's CSharpCallLua attribute lets a Lua table be adapted to this interface, so C# code can
    /// read drop data that is defined in Lua.
    /// </summary>
    [CSharpCallLua]
    public interface IDropData
    {
        long id { get; }
        long dropper { get; }
        string color { get; }
        string text { get; }
        string prefab { get; }
        Vector3 src { get; }
        Vector3 dst { get; }
        double begtime { get; }
        float duetime { get; }
        int dropType { get; }
        int variant { get; }
        bool overdue();
        /// <summary>
        /// Pickability takes the picker's entity id and an int auto value, and it is asked per call
        /// rather than stored.
        /// </summary>
        bool canPick(long entity, int auto);
        bool isPicked();
    }

    public interface IDropModifier
    {
        /// <summary>
        /// Receives the spawned GameObject together with the drop data, so it can adjust the object
        /// after creation.
        /// </summary>
        void Modify(IModelEntity en, IDropData s, GameObject go);
    }

    public interface IEntityController
    {
        void SetEntity(IModelEntity entity);
        void Pause();
        void Resume();
        /// <summary>
        /// Takes the current time as a double, so the caller controls the clock the controller
        /// updates against.
        /// </summary>
        void UpdateNow(double now);
    }

    public interface IEntityRetriver
    {
        IModelEntity entity { get; }
    }

    public interface IEntityWatcher
    {
        void OnEntityAwake(IModelEntity entity);
    }

    public interface IForceColorModifier
    {
        /// <summary>
        /// Alongside the color, a bool is passed by ref that an implementation may set as well.
        /// </summary>
        void Modify(IModelEntity self, ref Color value, ref bool val);
    }

    public interface IHitProof
    {
        IModelEntity self { get; }
        void Exit();
        /// <summary>
        /// Called once per HitPhase (search, before hit, damage) with the hit context by ref, so
        /// the implementation can alter the hit in place.
        /// </summary>
        void OnHit(HitPhase phase, ref HitContext ctx);
        bool temp { get; }
    }

    public interface IHud
    {
        float depth { get; }
        RectTransform transform { get; }
    }

    /// <summary>
    /// Lifecycle hooks for a label plus query hooks; each Get method returns a bool next to its out
    /// value in the Try style.
    /// </summary>
    public interface ILabelDeco
    {
        void OnEnter(LabelBase label);
        void OnUpdate(LabelBase label);
        void OnExit(LabelBase label);
        void OnShow(LabelBase label);
        void OnHide(LabelBase label);
        bool ForceRender(LabelBase label);
        string AttachBone(LabelBase label);
        bool GetPriority(LabelBase label, out int lv);
        bool GetLayer(LabelBase label, out int lv);
        bool GetOffset(LabelBase label, out Vector2 lv);
    }

    public interface ILabelDecoSource
    {
        ILabelDeco GetDeco();
    }

    /// <summary>
    /// A shield entity tied to a host: it holds the width, angle, distance and orientation of its
    /// shape, a hit count, and a broken state. SetBroken records who broke it and with which attack
    /// source, and GetBroken returns both through out arguments.
    /// </summary>
    public interface ILightShield : IComplexEntity, IEntity, ITicker, IDisposable, IAnimable, IMovable
    {
        ActionMode mode { get; set; }
        IModelEntity host { get; set; }
        int hit { get; set; }
        float width { get; }
        float angle { get; }
        float distance { get; }
        float orientation { get; }
        void SetBroken(IModelEntity broker, IAttackSource src);
        bool GetBroken(out IModelEntity broker, out IAttackSource src);
        ShapeShield GetShape();
    }

    /// <summary>
    /// The central entity contract: per-entity collections for render, shader, bone, buff, hit,
    /// action, think, property, attack, hit-proof, anti-hit, operation and target data, plus the
    /// data, physic and IO auxiliaries.
    /// </summary>
    public interface IModelEntity : IComplexEntity, IEntity, ITicker, IDisposable, IAnimable, IScalable, IBulletLauncher, IMovable, IRotatable, ISceneObject
    {
        bool interactive { get; set; }
        bool visible { get; set; }
        bool inView { get; set; }
        bool focusable { get; set; }
        NpcType npcType { get; set; }
        TerrainLayer terrain { get; set; }
        RenderCollection renderCollection { get; }
        ShaderCollection shaderCollection { get; }
        BoneCollection boneCollection { get; }
        BuffCollection buffCollection { get; }
        HitCollection hitCollection { get; }
        ActionCollection actionCollection { get; }
        ThinkCollection thinkCollection { get; }
        PropertyCollection propertyCollection { get; }
        AttackVOCollection attackCollection { get; }
        HitProofCollection hitProofCollection { get; }
        AntihitCollection antiHit { get; }
        OperationCollection operation { get; }
        TargetCollection targets { get; }
        /// <summary>
        /// aiLeader and opMode are settable, so the leading side and manual or auto operation can
        /// change at run time.
        /// </summary>
        AILeading aiLeader { get; set; }
        OperateMode opMode { get; set; }
        BuffControlMode buffMode { get; }
        ActionMode mode { get; set; }
        IAux_Data data { get; }
        IAuxPhysic physic { get; }
        IAuxIO io { get; set; }
        /// <summary>
        /// A per-entity System.Random together with nextRandom, so random values can be drawn per
        /// entity.
        /// </summary>
        System.Random randomSeed { get; }
        float nextRandom { get; }
        SimpleEvent<TouchEventType> mouseEvent { get; }
        bool isRendering { get; }
        /// <summary>
        /// The relation is stored as a property, and a separate method gives the relation toward a
        /// specific target.
        /// </summary>
        Relation relation { get; set; }
        Relation GetRelationTo(IModelEntity target);
        bool active { get; }
        bool isHost { get; }
        void OnInitialized();
    }

    public interface IModelRenderer : IRenderable, IAuxiliary
    {
        GameObject model { get; }
        /// <summary>
        /// Generic component lookups over the renderer's model, returning a single component or a
        /// list of them.
        /// </summary>
        T GetComponentInChildren<T>();
        IList<T> GetComponentsInChildren<T>();
        bool rendering { get; }
        IChildRenderer GetChildByName(string name);
    }

    public interface IRelationModifier
    {
        void Modify(IModelEntity self, ref Relation value);
    }

    /// <summary>
    /// Shared by model and child renderers: visibility and a ColorMatrix color transform.
    /// </summary>
    public interface IRenderable
    {
        bool visible { get; set; }
        ColorMatrix colorTransform { get; set; }
    }

    public interface IRendererFactory
    {
        /// <summary>
        /// Wraps a GameObject in a model renderer; the flag is given at creation and is stored with
        /// the renderer's handling of disposal.
        /// </summary>
        IModelRenderer Create(GameObject go, bool clearObjectAsDisposed);
    }

    public interface IRendererModifier
    {
        void SetEntity(IModelEntity entity);
        /// <summary>
        /// Draw receives the core renderer and the focus and selected flags for the entity set
        /// through SetEntity.
        /// </summary>
        void Draw(RendererCore render, bool focus, bool selected);
    }
}
