/*
 * Drives a client-side pet that follows the scene's follow target. Each tick it re-binds the
 * follow slot, copies the owner's host-focus slot into its own current target, tracks the entry
 * time of each action mode, and drops attack mode after ten seconds without a new attack. NPC
 * configuration arrives through SetNpcInfo, which copies hit, push, visibility, interaction and
 * physics settings from the NPC instance onto this object and the entity. SetNpcInfo must run
 * after SetEntity, since it writes through the entity. Relation queries return Self for the pet
 * itself and the default 0 for every other target.
 */
using game.ai.auxliliary;
using game.ai.entity;
using game.lua;
using game.manager;
using game.mono;
using game.mono.data;
using game.mono.data.npc;
using game.physic;
using pure.physic;
using pure.stateMachine;
using pure.ticker; 

namespace game.ai.client
{
  public class Aux_ClientPet : DataAuxilary, IAux_NpcData, IAux_Data, IAux_Relation, IAuxiliary, IAuxInternalTick, ITicker
  {
    private IModelEntity _entity;
    private ActionMode _mode;
    private const int ANTI_HIT = 4;
    private bool _isAttacking;
    private NpcInstance_Dll _inst;
    private TargetCollection.Slot _focus;
    private int _task;
    private int _npcId;
    /// <summary>
    /// Entry time for each action mode, indexed by the mode's integer value, so modes must stay
    /// below 20.
    /// </summary>
    private readonly double[] _modeTime = new double[20];

    public bool canPush { get; private set; }

    public bool canHitFly { get; private set; }

    public bool showBloodFly { get; private set; }

    public HitMode hitMode { get; private set; }

    public float dieAwayPossibility { get; private set; }

    public bool executed { get; private set; }

    int IAux_Data.careerId
    {
      get
      {
        return 0;
      }
    }

    public AssistData assist { get; private set; }

    public double enterAttackTime { get; private set; }

    public int pathFindLoopAdd
    {
      get
      {
        return 0;
      }
    }

    void IAux_Data.EnterAttack()
    {
    }

    public NpcType npcType
    {
      get
      {
        // Returns 0 until an NPC instance has been supplied.
        return this._inst ? this._inst.npcType : 0;
      }
    }

    /// <summary>
    /// Only the first call while idle sets AttackMode 1; every call restarts the ten-second window
    /// that Tick checks.
    /// </summary>
    public void EnterAttacking()
    {
      if (!this._isAttacking)
      {
        this._isAttacking = true;
        new AnimatorSetJob().SetInt(this._entity, pure.utils.animation.AnimatorType.AttackMode, 1);
      }
      this.enterAttackTime = this._entity.time.time;
    }

    public override void SetEntity(IEntity en)
    {
      this._entity = (IModelEntity) en;
      this._entity.antiHit.SetBase(ANTI_HIT);
      // Default assist data until SetNpcInfo replaces it with the instance's own.
      this.assist = AssistData.defaultV;
    }

    public override void Enter()
    {
      // The follow slot may be set to null here if the scene has no follow target yet;
      // update_follow fills it once one appears.
      this._entity.targets.Set(TargetType.Follow, SceneCenter.followTarget as IModelEntity);
    }

    /// <summary>
    /// With no follow target nothing changes, and the pet keeps its previous follow and current
    /// slots. Otherwise the follow slot is rewritten only when the id differs, while the
    /// current-target slot is copied from the owner's host focus on every tick.
    /// </summary>
    private void update_follow()
    {
      IModelEntity followTarget = SceneCenter.followTarget as IModelEntity;
      if (followTarget == null)
        return;
      if (this._entity.targets.GetSlot(TargetType.Follow).id != followTarget.id)
        this._entity.targets.Set(TargetType.Follow, followTarget);
      TargetCollection.Slot slot = followTarget.targets.GetSlot(TargetType.HostFocus);
      this._entity.targets.SetSlot(TargetType.Current, slot);
    }

    void ITicker.Tick(double now)
    {
      this.update_follow();
      this.update_mode();
      // Attack mode ends only after more than ten seconds without EnterAttacking. Example: entered
      // at 20.0, still attacking at 30.0, cleared at 30.1.
      if (!this._isAttacking || now - this.enterAttackTime <= 10.0)
        return;
      this._isAttacking = false;
      new AnimatorSetJob().SetInt(this._entity, pure.utils.animation.AnimatorType.AttackMode, 0);
    }

    private void update_mode()
    {
      ActionMode mode = this._entity.mode;
      if (mode == this._mode)
        return;
      this.on_exit_mode(this._mode);
      this._mode = mode;
      this.on_enter_mode(this._mode);
    }

    /// <summary>
    /// Returns Self only for the pet itself; every other target, including null, gets the default
    /// relation 0.
    /// </summary>
    public Relation GetRalationTo(IModelEntity target)
    {
      return target == this._entity ? Relation.Self : 0;
    }

    /// <summary>
    /// Updates the cache and the entity together, so update_mode sees no change and keeps the given
    /// time.
    /// </summary>
    public void SetModeTime(ActionMode m, double time)
    {
      this._modeTime[(int) m] = time;
      this._mode = m;
      this._entity.mode = m;
    }

    public double GetModeTime(ActionMode m)
    {
      return this._modeTime[(int) m];
    }

    private void on_enter_mode(ActionMode mode)
    {
      this._modeTime[(int) mode] = this._entity.time.time;
      if (mode == ActionMode.Dead)
      {
        this._entity.targets.Set(TargetType.HostFocus, null);
      }
      else
      {
        if (mode != ActionMode.Execute)
          return;
        this.executed = true;
      }
    }

    private void on_exit_mode(ActionMode mode)
    {
    }

    public bool active
    {
      get
      {
        this.update_mode();
        return this._mode != ActionMode.Dead;
      }
    }

    int IAux_NpcData.npcId
    {
      get
      {
        return this._npcId;
      }
    }

    void IAux_NpcData.SetNpcInfo(NpcInstance_Dll inst)
    {
      this._inst = inst;
      this.assist = inst.assist;
      NpcInitData initData = inst.initData;
      this.hitMode = initData.hitMode;
      this.dieAwayPossibility = initData.dieAwayPossibility;
      this.canPush = initData.canPush;
      this.canHitFly = initData.canHitFly;
      this.showBloodFly = initData.showBloodFly;
      // The init data replaces the base anti-hit of 4 set in SetEntity.
      this._entity.antiHit.SetBase(initData.antiHit);
      this._entity.focusable = initData.focusable;
      this._entity.interactive = initData.interactive;
      this._entity.shaderCollection.main.occlusion = initData.useOcclusion;
      // Links the instance back to this entity.
      inst.entity = this._entity;
      // npcId stays 0 when the instance has no NPC data.
      if ((bool)inst.npcData)
        this._npcId = inst.npcData.npcId;
      // Physics flags are combined; for example, gravity and collision on with geometry off give
      // UseGravity | UseCollide, which is cast to PhysicStatus.
      PhysicMode physicMode = PhysicMode.None;
      if (initData.useGravity)
        physicMode |= PhysicMode.UseGravity;
      if (initData.useGeometry)
        physicMode |= PhysicMode.UseGeometry;
      if (initData.useCollide)
        physicMode |= PhysicMode.UseCollide;
      this._entity.physicStatus = (PhysicStatus) physicMode;
      this._entity.navLayer = (short) initData.navLayer;
    }
  }
}
