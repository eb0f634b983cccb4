/*
 * On every tick, logs a snapshot of its entity's state machines as a Unity warning. The snapshot
 * holds the controller's source id, each machine's uuid with its running state name (or null), and
 * the entity's operation mode. Nothing is logged while the entity has no runtime controller.
 */
using System.Text;
using game.ai.entity;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.ticker;
using UnityEngine;

namespace game.ai.client
{
  public class Aux_MachineProfile : IAuxInternalTick, IAuxiliary, ITicker
  {
    private readonly StringBuilder _content = new StringBuilder();
    private IModelEntity _entity;

    void IAuxiliary.SetEntity(IEntity entity)
    {
      this._entity = (IModelEntity) entity;
    }

    void IAuxiliary.Enter()
    {
    }

    void IAuxiliary.Exit()
    {
    }

    void ITicker.Tick(double now)
    {
      // The builder is reused across ticks and cleared first, so each log holds only the current
      // snapshot.
      this._content.Clear();
      RpxController runtimeController = this._entity.runtimeController;
      if (runtimeController == null)
        return;
      // A null source id is written as an empty line.
      if (runtimeController.source != null)
        this._content.AppendLine(runtimeController.source.id ?? "");
      for (int index = 0; index < runtimeController.machineCount; ++index)
      {
        RpxMachine machine = runtimeController.GetMachineAt(index);
        this._content.AppendLine(string.Format("machine [{0}] : {1}", index, machine.sourceMachine.uuid));
        RpxState runningState = machine.GetRunningState();
        if (runningState != null)
          this._content.AppendLine("\t state : " + runningState.source.stateName);
        else
          this._content.AppendLine("\t state : null");
      }
      this._content.AppendLine(string.Format("operation:{0}", this._entity.opMode));
      Debug.LogWarning(this._content.ToString());
    }
  }
}
