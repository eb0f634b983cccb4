/*
 * Runs the per-tick client bookkeeping for the locally controlled host entity. It follows the
 * entity's action mode, reports its host-focus target to Lua and keeps a client-task flag in sync
 * with the scene. It also ends combat after a timeout and shows or hides a mount attachment
 * through the animator. Tick runs these steps in a fixed order: a change to Dead clears the focus
 * before the focus is reported, and the mount decision reads the combat flag after the timeout has
 * been applied. The class also answers relation queries toward other entities and records the
 * entity time at which each action mode was entered.
 */
using System;
using game.ai.auxliliary;
using game.ai.entity;
using game.lua;
using game.manager;
using game.mono;
using game.mono.data;
using game.mono.mono;
using pure.stateMachine;
using pure.ticker;
using pure.utils.animation;
using UnityEngine; 

namespace game.ai.client
{
  public class Aux_ClientHost : DataAuxilary, IAux_Data, IAux_Relation, IAuxiliary, IAuxInternalTick, ITicker
  {
    private IModelEntity _entity;
    private ActionMode _mode;
    private const int ANTI_HIT = 4;
    private bool _fighting;
    private double _attackTime;
    private TargetCollection.Slot _focus;
    private int _task;
    private const double ATTACK_DURATION = 5.0;
    private IChildRenderer _mount;
    /// <summary>
    /// Entry time for each action mode, indexed by the mode's integer value, so every ActionMode
    /// passed in must be below 20.
    /// </summary>
    private readonly double[] _modeTime = new double[20];
    /// <summary>
    /// Hash of the mount attachment point, used both to look up the child renderer and to switch
    /// its visibility.
    /// </summary>
    private static int mount_hash = RoleBone.Hash("sit_pos_0");

    bool IAux_Data.canPush
    {
      get
      {
        return true;
      }
    }

    bool IAux_Data.canHitFly
    {
      get
      {
        return true;
      }
    }

    bool IAux_Data.showBloodFly
    {
      get
      {
        return true;
      }
    }

    HitMode IAux_Data.hitMode
    {
      get
      {
        return HitMode.Invalid;
      }
    }

    float IAux_Data.dieAwayPossibility
    {
      get
      {
        return 0.0f;
      }
    }

    int IAux_Data.careerId
    {
      get
      {
        return BridgeCallEntity.careerId;
      }
    }

    public bool executed { get; private set; }

    public AssistData assist { get; private set; }

    public int pathFindLoopAdd { get; private set; }

    /// <summary>
    /// Only the first call while idle turns combat on and pushes AttackMode 1 to the animator;
    /// every call restarts the five-second timeout that update_attacking checks.
    /// </summary>
    public void EnterAttack()
    {
      if (!this._fighting)
      {
        this._fighting = true;
        new AnimatorSetJob().SetInt(this._entity, AnimatorType.AttackMode, 1);
      }
      this._attackTime = this._entity.time.time;
    }

    public override void SetEntity(IEntity en)
    {
      // The entity must be an IModelEntity, since every later member uses it as one; its base
      // anti-hit is set to 4.
      this._entity = (IModelEntity) en;
      this._entity.Attach<Aux_SkillLocate>(new Aux_SkillLocate());
      this._entity.antiHit.SetBase(ANTI_HIT);
    }

    public override void Enter()
    {
      // The bool conversion treats a missing scene setting as absent, so follow data falls back to
      // AssistData.defaultV and the path-find loop bonus falls back to 0.
      PlaceAutoModeSetting_Dll autoSetting = SceneCenter.autoSetting;
      this.assist = (bool) autoSetting ? autoSetting.followData : AssistData.defaultV;
      this.pathFindLoopAdd = (bool) autoSetting ? autoSetting.playerPathFindLoopAdd : 0;
    }

    void ITicker.Tick(double now)
    {
      this.update_mode();
      this.update_focus();
      this.update_task_status();
      this.update_attacking(now);
      this.update_animator();
      Aux_ClientHost.report_enter();
      BridgeNotify.ReportMissing();
    }

    private static void report_enter()
    {
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the timeout applies only while fighting, but safe
    /// terrain or death resets combat in every case and resends AttackMode 0 on each such tick.
    /// Example: EnterAttack at 100.0 is still fighting at 105.0, because the check is strictly
    /// greater, and is reset at 105.1.
    /// </summary>
    private void update_attacking(double now)
    {
      if (this._fighting && now - this._attackTime > ATTACK_DURATION || (this._entity.terrain & TerrainLayer.Safe) != 0 || this._entity.mode == ActionMode.Dead)
      {
        this._fighting = false;
        new AnimatorSetJob().SetInt(this._entity, AnimatorType.AttackMode, 0);
      }
    }

    /// <summary>
    /// Clears the focus in safe terrain and purges stale focus entries. It then reports to Lua only
    /// when the host-focus slot differs from the cached one; an empty slot is reported as id -1
    /// with entity type 0.
    /// </summary>
    private void update_focus()
    {
      TargetCollection targets = this._entity.targets;
      if ((this._entity.terrain & TerrainLayer.Safe) != 0)
        targets.Set(TargetType.HostFocus, null);
      targets.PurgeFocusList();
      TargetCollection.Slot slot = targets.GetSlot(TargetType.HostFocus);
      if (slot.id == (long) this._focus)
        return;
      this._focus = slot;
      IModelEntity entity = slot.entity;
      long focusId = entity != null ? entity.id : -1L;
      EntityType focusType = entity != null ? entity.entityType : 0;
      BridgeCallLua.SetFocus(focusId, (int) focusType);
    }

    /// <summary>
    /// Mode changes are found by polling the entity, so on_enter_mode fires once per change, and
    /// only when this runs, on each tick or when active is read.
    /// </summary>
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
    /// Checks run in a fixed order: self, then null or inactive targets (default relation 0), then
    /// any scene-wide modifier, then NPC flags with the priority Broken, SystemNpc, Pet, Npc. A pet
    /// that follows this host is an ally; otherwise it gets this entity's relation to its owner, or
    /// 0 when it follows nobody.
    /// </summary>
    Relation IAux_Relation.GetRalationTo(IModelEntity target)
    {
      if (target == this._entity)
        return Relation.Self;
      if (target == null || !target.active)
        return 0;
      ISceneRelationModifier relationModifier = SceneCenter.relationModifier;
      Relation relation;
      if (relationModifier != null && relationModifier.GetRelation(this._entity, target, out relation))
        return relation;
      if ((target.entityType & EntityType.Npc) != 0)
      {
        NpcType npcType = target.npcType;
        if ((npcType & NpcType.Broken) != 0)
          return Relation.Enemy;
        if ((npcType & NpcType.SystemNpc) != 0)
          return Relation.Ally;
        if ((npcType & NpcType.Pet) != 0)
        {
          IModelEntity followed = target.targets.Get(TargetType.Follow);
          if (followed == this._entity)
            return Relation.Ally;
          return followed != null ? this._entity.GetRelationTo(followed) : 0;
        }
        return (npcType & NpcType.Npc) == 0 ? 0 : target.relation;
      }
      // Non-NPC targets use the relation value stored on the target itself.
      return target != this._entity ? target.relation : Relation.Self;
    }

    /// <summary>
    /// Writes the mode to both the cache and the entity, so the next update_mode sees no change and
    /// on_enter_mode does not overwrite the supplied time.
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
      // Entering a mode stamps it with the entity clock. Entering Dead drops the host focus, and
      // entering Execute sets executed, which nothing in this class resets.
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

    /// <summary>
    /// Reading this property runs update_mode, so mode-entry side effects can happen during a plain
    /// query.
    /// </summary>
    public bool active
    {
      get
      {
        this.update_mode();
        return this._mode != ActionMode.Dead;
      }
    }

    public bool clientTask
    {
      get
      {
        return this._task != 0;
      }
    }

    /// <summary>
    /// The task value is 1 when the scene requires client handling of this entity and 0 otherwise;
    /// set_task notifies the bridge only when the value changes.
    /// </summary>
    private void update_task_status()
    {
      bool clientMust = SceneCenter.ClientMust(this._entity);
      this.set_task(clientMust ? 1 : 0);
    }

    private void set_task(int val)
    {
      if (this._task == val)
        return;
      this._task = val;
      BridgeNotify.NotifyTask(val);
    }

    /// <summary>
    /// Finds the mount child once and caches it; while no renderer is attached, the lookup is
    /// retried on every tick.
    /// </summary>
    private void fetch_render_part()
    {
      if (this._mount != null)
        return;
      RendererCore renderer = this._entity.GetAttach<RendererCore>();
      if (renderer == null)
        return;
      this._mount = renderer.GetChild(Aux_ClientHost.mount_hash);
    }

    /// <summary>
    /// The mount is shown only when a mount model exists and the entity is not dead, not in safe
    /// terrain and not fighting. Example: an alive entity outside safe terrain, with a model and no
    /// fight, shows it, and starting a fight hides it on the same tick. Visibility and MountMode
    /// are written on every tick, not only on change.
    /// </summary>
    private void update_animator()
    {
      this.fetch_render_part();
      bool hasMountModel = this._mount != null && (bool) this._mount.model;
      bool isDead = this._entity.mode == ActionMode.Dead;
      bool inSafeTerrain = (this._entity.terrain & TerrainLayer.Safe) != 0;
      bool fighting = this._fighting;
      bool showMount = hasMountModel;
      if (isDead | inSafeTerrain)
        fighting = false;
      if (inSafeTerrain | fighting | isDead)
        showMount = false;
      if (showMount)
      {
        this._entity.shaderCollection.SetVisible(Aux_ClientHost.mount_hash, true);
        new AnimatorSetJob().SetInt(this._entity, AnimatorType.MountMode, 1);
      }
      else
      {
        this._entity.shaderCollection.SetVisible(Aux_ClientHost.mount_hash, false);
        new AnimatorSetJob().SetInt(this._entity, AnimatorType.MountMode, 0);
      }
    }
  }
}
