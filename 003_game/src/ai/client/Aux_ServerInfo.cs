/*
 * Applies and publishes entity transforms exchanged with the server through the Lua bridge. Lua
 * calls Execute on Action_Transform or Action_DeadFall, which finds the entity and passes the
 * message to whichever receiver its operation has registered. A receiver either stores the latest
 * plain position for smoothing or starts a transform task that moves the entity each tick until
 * done. Aux_ServerInfoReceiver also smooths toward plain updates, while the Local variant only
 * runs tasks. Aux_ServerInfoSender works the other way, reporting position, orientation, animation
 * and terrain changes through BridgeNotify.
 */
using System;
using game.ai.entity;
using game.lua;
using game.manager;
using game.mono.data;
using game.physic;
using pure.lua;
using pure.physic;
using pure.stateMachine;
using pure.ticker;
using pure.utils.memory;
using UnityEngine;
using XLua;

namespace game.ai.client
{
  /// <summary>
  /// A one-shot movement driven from a receiver's Tick; the receiver drops it as soon as done is
  /// set.
  /// </summary>
  internal abstract class TransformTask
  {
    internal IModelEntity entity;
    internal Vector3 position;
    internal float orient;
    internal bool done;

    internal abstract void Update(double now);
  }

  internal class TransformTask_DeadFall : TransformTask
  {
    internal double fallTime;

    /// <summary>
    /// Recomputes the fall from the stored start point rather than the current position, with drop
    /// = 0.5 * 9.8 * t². For example, 1 s after fallTime the entity is 4.9 below its start. The
    /// task ends on landing at y = 0, and also as soon as the entity leaves Dead.
    /// </summary>
    internal override void Update(double now)
    {
      if (this.entity.mode != ActionMode.Dead)
      {
        this.done = true;
      }
      else
      {
        float elapsed = (float) (now - this.fallTime);
        Vector3 position = this.position;
        position.y -= 9.8f * elapsed * elapsed * 0.5f;
        if (position.y <= 0.0)
        {
          position.y = 0.0f;
          this.done = true;
        }
        this.entity.MoveTo(position);
      }
    }
  }

  internal class TransformTask_ForceSmooth : TransformTask
  {
    private Vector3 _velocity;

    /// <summary>
    /// Orientation snaps at once while position eases with SmoothDamp. The task finishes when the
    /// squared distance falls below 0.001, about 0.032 units. Velocity persists across frames and
    /// across retargets of the same task.
    /// </summary>
    internal override void Update(double now)
    {
      this.entity.orientation = this.orient;
      Vector3 current = this.entity.position;
      Vector3 next = Vector3.SmoothDamp(current, this.position, ref this._velocity, GameTicker.moveSmooth, GameTicker.moveMaxSpeed, Time.deltaTime);
      this.entity.MoveTo(next);
      if ((double) (next - this.position).sqrMagnitude >= 1.0 / 1000.0)
        return;
      this.done = true;
    }
  }

  [GCOptimize]
  [LuaCallCSharp]
  [LuaNameSpace]
  public struct Action_Transform
  {
    public long id;
    public long frame;
    public Vector3 position;
    public Vector3 rotate;
    public int mode;

    public override string ToString()
    {
      return string.Format("AT(id:{0}, frame:{1}, pos:{2}, rot:{3})", this.id, this.frame, this.position, this.rotate);
    }

    /// <summary>
    /// Looks the entity up by id: a missing entity is reported to the bridge, and an entity with no
    /// receiver ignores the message.
    /// </summary>
    public void Execute()
    {
      IModelEntity modelEntity = EntityManager.Find<IModelEntity>(this.id);
      if (modelEntity == null)
      {
        BridgeNotify.ReportMissingEntity(this.id);
      }
      else
      {
        IAuxServerReceiver receiver = modelEntity.operation.receiver;
        if (receiver == null)
          return;
        receiver.Recv(this);
      }
    }
  }

  [GCOptimize]
  [LuaCallCSharp]
  [LuaNameSpace]
  public struct Action_DeadFall
  {
    public long id;
    public Vector3 position;

    public void Execute()
    {
      IModelEntity modelEntity = EntityManager.Find<IModelEntity>(this.id);
      if (modelEntity == null)
      {
        BridgeNotify.ReportMissingEntity(this.id);
      }
      else
      {
        IAuxServerReceiver receiver = modelEntity.operation.receiver;
        if (receiver == null)
          return;
        receiver.Recv(this);
      }
    }
  }

  public class Aux_ServerInfoReceiver : IAuxServerReceiver, IAuxInternalTick, IAuxiliary, ITicker
  {
    /// <summary>
    /// Latest plain server transform; frame 0 with a zero position means no update has arrived yet.
    /// </summary>
    private long _frame;
    private Vector3 _position;
    private float _orientation;
    private TransformTask _task;
    private IModelEntity _entity;
    private Vector3 _velocity;

    /// <summary>
    /// None stores the target for Tick's smoothing. The force modes retarget an active task of the
    /// same kind, or else replace whatever task was running; an unknown mode throws.
    /// </summary>
    void IAuxServerReceiver.Recv(Action_Transform info)
    {
      switch ((Action_TransformMode) info.mode)
      {
        case Action_TransformMode.None:
          this._frame = info.frame;
          this._position = info.position;
          this._orientation = info.rotate.y;
          break;
        case Action_TransformMode.ForceSmooth:
          if (!(this._task is TransformTask_ForceSmooth task))
          {
            task = new TransformTask_ForceSmooth();
            task.entity = this._entity;
            this._task = task;
          }
          task.position = info.position;
          task.orient = info.rotate.y;
          break;
        case Action_TransformMode.ForceHard:
          if (!(this._task is TransformTask_FormHard hardTask))
          {
            hardTask = new TransformTask_FormHard();
            hardTask.entity = this._entity;
            this._task = hardTask;
          }
          hardTask.position = info.position;
          hardTask.orient = info.rotate.y;
          // Each hard update sets the task's frame back to 0.
          hardTask.frame = 0;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// A repeated dead-fall message restarts the fall from the new position at the current entity
    /// time.
    /// </summary>
    void IAuxServerReceiver.Recv(Action_DeadFall info)
    {
      if (!(this._task is TransformTask_DeadFall task))
      {
        task = new TransformTask_DeadFall();
        task.entity = this._entity;
        this._task = task;
      }
      task.position = info.position;
      task.fallTime = this._entity.time.time;
    }

    bool IAuxServerReceiver.forceMoving
    {
      get
      {
        return this._task != null;
      }
    }

    void IAuxiliary.SetEntity(IEntity entity)
    {
      this._entity = (IModelEntity) entity;
    }

    void IAuxiliary.Enter()
    {
      // Physics is switched off, then this receiver registers itself on the entity's operation so
      // incoming messages are routed here.
      this._entity.physicStatus = PhysicStatus.None;
      this._entity.operation.receiver = this;
    }

    void IAuxiliary.Exit()
    {
    }

    /// <summary>
    /// A running task takes priority and blocks smoothing, and on the tick it completes nothing
    /// else moves the entity. Otherwise the entity eases toward the last server position, but only
    /// after a frame above 0 has arrived and while x and z are both above zero. A target at or
    /// below zero on either axis is never followed.
    /// </summary>
    void ITicker.Tick(double now)
    {
      if (this._task != null)
      {
        this._task.Update(now);
        if (!this._task.done)
          return;
        this._task = null;
      }
      else if (!(this._position == Vector3.zero) && !(this._position.x <= 0.0) && !(this._position.z <= 0.0) && this._frame > 0L)
      {
        Vector3 position = this._entity.position;
        Vector3 next = Vector3.SmoothDamp(position, this._position, ref this._velocity, GameTicker.moveSmooth, GameTicker.moveMaxSpeed, Time.deltaTime);
        this._entity.MoveTo(next);
        this._entity.orientation = this._orientation;
      }
    }
  }

  /// <summary>
  /// Handles tasks the same way as the remote receiver, but ignores plain None updates and leaves
  /// physics status unchanged.
  /// </summary>
  public class Aux_ServerInfoReceiverLocal : IAuxServerReceiver, IAuxInternalTick, IAuxiliary, ITicker
  {
    private IModelEntity _entity;
    private TransformTask _task;

    public void Recv(Action_Transform info)
    {
      switch ((Action_TransformMode) info.mode)
      {
        case Action_TransformMode.ForceSmooth:
          if (!(this._task is TransformTask_ForceSmooth task))
          {
            task = new TransformTask_ForceSmooth();
            task.entity = this._entity;
            this._task = task;
          }
          task.position = info.position;
          task.orient = info.rotate.y;
          break;
        case Action_TransformMode.ForceHard:
          if (!(this._task is TransformTask_FormHard hardTask))
          {
            hardTask = new TransformTask_FormHard();
            hardTask.entity = this._entity;
            this._task = hardTask;
          }
          hardTask.position = info.position;
          hardTask.orient = info.rotate.y;
          hardTask.frame = 0;
          break;
        case Action_TransformMode.None:
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    void IAuxServerReceiver.Recv(Action_DeadFall info)
    {
      if (!(this._task is TransformTask_DeadFall task))
      {
        task = new TransformTask_DeadFall();
        task.entity = this._entity;
        this._task = task;
      }
      task.position = info.position;
      task.fallTime = this._entity.time.time;
    }

    bool IAuxServerReceiver.forceMoving
    {
      get
      {
        return this._task != null;
      }
    }

    void IAuxiliary.SetEntity(IEntity entity)
    {
      this._entity = (IModelEntity) entity;
    }

    void IAuxiliary.Enter()
    {
      this._entity.operation.receiver = this;
    }

    void IAuxiliary.Exit()
    {
    }

    void ITicker.Tick(double now)
    {
      if (this._task == null)
        return;
      this._task.Update(now);
      if (!this._task.done)
        return;
      this._task = null;
    }
  }

  public class Aux_ServerInfoSender : IAuxInternalTick, IAuxiliary, ITicker
  {
    public string source;
    private int _source;
    private IModelEntity _entity;
    private TerrainLayer _layer;
    private Vector3 _position;
    private float _orient;
    private AnimCollection.Collection _anims = new AnimCollection.Collection();

    void IAuxiliary.SetEntity(IEntity entity)
    {
      this._entity = (IModelEntity) entity;
    }

    void IAuxiliary.Enter()
    {
      this._position = this._entity.position;
      this._orient = this._entity.orientation;
      this._layer = this._entity.terrain;
      // Takes a baseline snapshot so the first tick sends only real changes; the source string is
      // hashed once into the id sent with every notification.
      this._source = pure.utils.mathTools.GUID.GetHashCode(this.source);
    }

    void IAuxiliary.Exit()
    {
    }

    void ITicker.Tick(double now)
    {
      // Skips sending only when the entity is not client-led and the server holds authority; if
      // either condition fails, updates go out.
      if (this._entity.aiLeader != AILeading.ByClient && this._entity.operation.GetAuthority() == OperateAuthority.Server)
        return;
      this.send_position();
      this.send_animation();
      this.send_terrain();
    }

    /// <summary>
    /// Moves the baseline without notifying, so the next tick sends only if the entity has moved
    /// away from it.
    /// </summary>
    public void Set(Vector3 p, float o)
    {
      this._position = p;
      this._orient = o;
    }

    /// <summary>
    /// Teleports and reports at once with mode value 2, where periodic updates use 0.
    /// </summary>
    public void SuddenMove(Vector3 p, float o)
    {
      this._position = p;
      this._orient = o;
      this._entity.MoveTo(p);
      this._entity.orientation = o;
      BridgeNotify.NotifyTransform(this._entity.id, this._source, this._position, this._orient, this._entity.operation.lockFrame, 2);
    }

    private void send_position()
    {
      bool changed = false;
      // Thresholds compare against the last values sent, so slow drift builds up until it crosses
      // them: a move of more than 0.1 units (squared 0.01) or an orientation change above 1.0. For
      // example, moving 0.05 per tick is sent on the third tick.
      if ((this._entity.position - this._position).sqrMagnitude > 0.01)
      {
        changed = true;
        this._position = this._entity.position;
      }
      if ((double) Mathf.Abs(this._entity.orientation - this._orient) > 1.0)
      {
        this._orient = this._entity.orientation;
        changed = true;
      }
      if (!changed)
        return;
      BridgeNotify.NotifyTransform(this._entity.id, this._source, this._position, this._orient, this._entity.operation.lockFrame, 0);
    }

    private void send_animation()
    {
      AnimCollection.Collection main = this._entity.animCollection.main;
      // The using block disposes the pooled list on both the empty early return and the normal
      // path.
      using (RecycleListVO<Action_Animation> recycleListVo = new RecycleListVO<Action_Animation>())
      {
        System.Collections.Generic.List<Action_Animation> list = recycleListVo.list;
        // _anims.Update fills the list from the entity's main animation collection. When it yields
        // nothing, no notification is sent; otherwise each entry goes out with the same lock
        // frame.
        this._anims.Update(main, list);
        if (list.Count == 0)
          return;
        long lockFrame = this._entity.operation.lockFrame;
        foreach (Action_Animation anim in list)
          BridgeNotify.NotifyAnmiator(this._entity.id, this._source, anim, lockFrame);
      }
    }

    /// <summary>
    /// The terrain layer is sent only when it differs from the last value sent.
    /// </summary>
    private void send_terrain()
    {
      if (this._layer == this._entity.terrain)
        return;
      this._layer = this._entity.terrain;
      BridgeNotify.NotifyTerrainLayer(this._entity.id, this._source, (int) this._layer);
    }
  }
}
