/*
 * Represents a bullet shown on the client whose motion follows the server instead of local
 * simulation. Each tick it moves toward the last server position, then runs its attached
 * components, such as a bone binding that sets the position directly, and disposes itself when
 * marked or too old. Every position change records the previous position and reinserts the bullet
 * into the scene's area-of-interest index.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.ai.firefx;
using game.lua;
using game.manager;
using game.physic;
using game.scene;
using pure;
using pure.physic;
using pure.stateMachine;
using pure.stateMachine.core;
using pure.ticker;
using pure.utils;
using pure.utils.color;
using pure.utils.material;
using pure.utils.timeScale;
using UnityEngine;

namespace game.ai.client
{
  public class ClientBullet : ComplexEntity, IBullet, firefx.IBulletLauncher, IMovable, IRotatable, IScalable
  {
    public Transform space { get; set; }

    public bool sycnLayer { get; set; }

    public int spaceLayer { get; set; }

    public long owner { get; set; }

    public bool playing { get => true; set { /* not implement */ } }

    public bool stopped { get; set; }

    public FireFxEnirorment enirorment { get; set; }

    public Vector3 prevPosition { get; private set; }

    public bool isFlyBullet { get; set; }

    public Vector3 groudPosition { get; set; }

    public float delay { get; set; }

    public TimeScaleType delayScaleType { get; set; }

    public OrientMode orientMode { get; set; }

    public Vector3 destinty { get; set; }

    public bool visible { get; set; }

    public int index { get; set; }

    public int cntSibling { get; set; }

    public int cntBounce { get; set; }

    public IModelEntity target { get; set; }

    public IFireFxControl controller => null;

    public IModelEntity host
    {
      get
      {
        // The owner's entity is resolved on first use and cached; while it isn't found, the lookup
        // repeats on each access, and owner 0 means no host.
        if (_host == null && owner != 0)
        {
          _host = EntityManager.Find<IModelEntity>(owner);
        }
        return _host;
      }
    }

    public TimeScale timeScale { get; set; }


    /// <summary>
    /// 计时模式
    /// </summary>
    public TimeScaleType timeScaleType { get; set; }

    public Vector3 position { get; private set; }

    public Vector3 localPosition => position;

    public float radius { get; set; }

    public float height { get; set; }

    public float speed { get; set; }

    public IAoiBlock aoiblock { get; set; }

    public IAoi aoi { get; }

    public PhysicStatus physicStatus { get; set; }

    public Movement movement { get; set; }

    public Vector3 velocity
    {
      get => _velocity;
      set
      {
        // A zero assignment is ignored and keeps the last velocity; update_position writes
        // _velocity directly, so smoothing can still bring it to zero.
        if (value == Vector3.zero)
        {
          return;
        }
        _velocity = value;
      }
    }

    public Vector3 preferVelocity { get; set; }

    public float maxSpeed { get; set; }

    public int triangle { get; set; }

    public short navLayer { get; set; }

    public IPhysicScene navScene => null;

    public RvoData rvo { get; set; }

    public Quaternion rotate { get; set; }

    public float orientation { get; set; }

    public float localOrient => orientation;

    private IModelEntity _host;

    public void AddTimeScale(TimeScaleData val)
    {
    }

    public float DistanceTo(IMovable tgt)
    {
      return tgt != null ? (tgt.position - position).magnitude : 0;
    }

    public void Init(BulletEmitBase emit, firefx.IBulletLauncher launcher, FireFxInput input, FireFxOutput output)
    {
    }

    public void LookAt(Vector3 p)
    {
      
    }


    public void LookAt(IMovable p)
    {
    }

    public void MoveTo(Vector3 p)
    {
      // Moving to the current position does nothing, so prevPosition keeps the last real step.
      if (position == p)
      {
        return;
      }
      prevPosition = this.position;
      position = p;
      if (this.aoi != null)
      {
        this.aoi.Insert(this);
      }
    }


    public void PopTimeScale()
    {
    }

    public List<IBulletRenderModifier> modifiers { get; }

    public IDictionary<long, int> targetHit => null;

    public override void Initialize()
    {
    }

    /// <summary>
    /// 绑定模式下 子弹的所有位置将会由绑定目标决定
    /// 非同步模式下会根据平滑算法移动到目标处
    /// </summary>
    public bool binding;

    /// <summary>
    /// 按照服务器的推送位置的最终位置
    /// </summary>
    public Vector3 serverPos;
    
    public float scale { get; set; } = 1;

    public ClientBullet()
    {
      // Defaults are set here: visible, no physics, server-controlled, placed under the scene root
      // when one exists, and a birth time read from SystemTime for the age limit.
      aoi = SceneCenter.aoi;
      if (SceneCenter.root)
      {
        space = SceneCenter.root.transform;
      }
      physicStatus = PhysicStatus.None;
      visible = true;
      serverControl = true;
      _birth = SystemTime.GetTime();
      modifiers = new List<IBulletRenderModifier>();
      enirorment = new FireFxEnirorment
      {
        space = SceneCenter.rootTransform,
        fightable = true,
        forceLayer = false
      };
    }


    public void Start()
    {
    }


    public override void Tick(double now)
    {
      if (this.isDisposed)
      {
        return;
      }
      // Position updates before the attached components tick, so in binding mode a bind
      // component's MoveTo during UpdateAuxiliary sets the final position for this tick.
      update_position();
      base.UpdateAuxiliary(now);
      // Disposal happens here once a removal mark is set or the age exceeds MAX_BULLET_LIFE; for
      // example, born at 10 and ticked at 131 gives 121, which is over 120.
      if (this.willDispose || now - _birth > MAX_BULLET_LIFE)
      {
        this.Dispose();
      }
    }

    private void update_position()
    {
      var p0 = this.position;
      var p1 = p0;
      // Without binding, the bullet eases toward serverPos with SmoothDamp, using the global
      // smoothing time and speed cap and carrying _velocity between frames; with binding it stays
      // where it is here.
      if (!binding)
      {
        var smooth = GameTicker.bulletSmooth;
        var maxSpeed = GameTicker.bulletMaxSpeed;
        p1 = Vector3.SmoothDamp(p0, serverPos, ref _velocity, smooth, maxSpeed, Time.deltaTime);
      }
      if (p0 == p1)
      {
        return;
      }

      prevPosition = this.position;
      position = p1;
      if (this.aoi != null)
      {
        this.aoi.Insert(this);
      }
    }

    protected override void DoDispose(bool disposing)
    {
      // After the base disposal the bullet is also removed from its area-of-interest block, if it
      // was placed in one.
      base.DoDispose(disposing);
      if (aoiblock != null)
      {
        aoiblock.Remove(this);
      }
    }

    private const double MAX_BULLET_LIFE = 120;

    private readonly double _birth;

    private Vector3 _velocity;
  }
}
