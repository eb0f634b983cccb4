/*
 * Drives an entity's switch between automatic and manual operation through a three-stage state
 * held in _status. While Idle each tick tries to load the scene's auto settings; while Warm it
 * waits for the warm-up time; while Running it compares the requested auto flag with the entity's
 * current operate mode and pushes any change to the entity and to Lua. The stages are checked in
 * sequence within one tick, so a single call can move from Idle through Warm into Running.
 */
using game.ai.entity;
using game.lua;
using game.ai.machine;
using game.manager;
using game.mono.data;
using game.mono;
using game.mono.mono;
using game.scene;
using pure.stateMachine;
using pure.stateMachine.core;
using pure.ticker;
using UnityEngine;

namespace game.ai.client
{
  public class Aux_AutoMode : IAuxInternalTick
  {
    private IModelEntity _entity;
    private AutoMode _auto;

    private OperationCollection _opc;
    /// <summary>
    /// Minimum gap between the last recorded operation and a switch back to auto; the configured
    /// value replaces it, floored at 1.
    /// </summary>
    private double _timeBackAuto = 10;
    private double _warmDue;
    private PlayerAutoMode _enterMode;
    private status_t _status;

    public AutoMode auto
    {
      get => _auto;
      set
      {
        if (_auto == value)
        {
          return;
        }

        // Changing the requested flags resets the last-operation stamp, so the back-to-auto delay
        // is measured from that reset value; assigning the same value returns early and keeps the
        // stamp.
        _auto = value;
        _entity.operation.lastOptTime = default;
      }
    }

    void IAuxiliary.SetEntity(IEntity entity)
    {
      _entity = (IModelEntity) entity;
      _opc = _entity.operation;
    }

    void IAuxiliary.Enter()
    {
    }

    void IAuxiliary.Exit()
    {
    }

    private void tryget_config()
    {
      if (!SceneManager.running)
      {
        return;
      }

      // Returns while still Idle until the scene runs and the settings object tests true, so the
      // lookup is retried on every tick until both hold.
      var cfg = SceneCenter.autoSetting;
      if (!(bool) cfg)
      {
        return;
      }

      _timeBackAuto = Mathf.Max(cfg.timeBackAuto, 1);
      _warmDue = Mathf.Max(cfg.warmUp, 1);
      _enterMode = cfg.enterMode;
      _warmDue += _entity.time.time;
      _status = status_t.Warm;
    }

    void ITicker.Tick(double now)
    {
      if (_status == status_t.Idle)
      {
        tryget_config();
      }

      if (_status == status_t.Warm)
      {
        if (now >= _warmDue)
        {
          begin();
        }
      }

      if (_status == status_t.Running)
      {
        update_operate_mode(now);
      }
    }

    private void begin()
    {
      if (_status != status_t.Warm)
      {
        return;
      }

      _status = status_t.Running;
      // Entering Running with the Automatic entry mode also switches auto fight on through the
      // bridge.
      if (_enterMode == PlayerAutoMode.Automatic)
      {
        BrigeAutoFight.SetAutoMode(1);
      }
    }

    private bool skilling()
    {
      return _entity.runtimeController.GetParam().GetBool(AIMachineParameter.IS_SKILLING);
    }

    private void update_operate_mode(double now)
    {
      if (_entity.mode == ActionMode.Dead)
      {
        return;
      }

      if (skilling())
      {
        return;
      }

      var wanted = (_auto & AutoMode.Auto) != 0 ? OperateMode.Auto : OperateMode.Manual;
      var cur = _entity.opMode;
      if (wanted == cur)
      {
        return;
      }

      // Only the switch into auto is delayed: with a delay of 10 and the last operation at 100, a
      // tick at 105 stays manual and one at 110 switches. A switch to manual happens at once.
      if (wanted == OperateMode.Auto)
      {
        if (now - _opc.lastOptTime.time < _timeBackAuto)
        {
          return;
        }
      }

      _entity.opMode = wanted;
      BridgeCallLua.SetOpMode(_entity.id, (int) wanted);
    }

    private enum status_t
    {
      /// <summary>
      /// 未设置
      /// </summary>
      Idle = 0,

      /// <summary>
      /// 预热阶段
      /// </summary>
      Warm = 1,

      /// <summary>
      /// 运行阶段 
      /// </summary>
      Running = 2,
    }
  }
}
