/*
 * Automatically picks up drop entities for its owner. Once a second, while auto pickup is enabled
 * in the bridge, it scans every entity, keeps those that pass both the self-only and the auto
 * check, and calls Pick on each one. The public drops set holds the last scan's picks, and Purge
 * prunes it.
 */
using System;
using System.Collections.Generic;
using game.ai.entity;
using game.lua;
using game.manager;
using game.mono.data;
using pure.stateMachine;
using pure.ticker;

namespace game.ai.client
{
  public class Aux_DropCollection : IAuxInternalTick, IAuxiliary, ITicker
  {
    public readonly HashSet<IModelEntity> drops = new HashSet<IModelEntity>();
    private HashSet<IModelEntity> _autos = new HashSet<IModelEntity>();
    public IModelEntity target;
    private IModelEntity _entity;
    private double _picktime;

    /// <summary>
    /// Rejects null, disposing or self entities, dying or dead ones, non-drops and anything already
    /// in drops. It then defers to the drop's own check for the given mode.
    /// </summary>
    public bool Check(IModelEntity m, DropCheckMode mode)
    {
      if (m == null || m.willDispose || m == this._entity || (m.mode == ActionMode.PreDead || m.mode == ActionMode.Dead || m.mode == ActionMode.AfterDead) || ((m.entityType & EntityType.Drop) == 0 || !(m.data is Aux_Drop drop)) || this.drops.Contains(m))
        return false;
      return drop.Check(this._entity, mode);
    }

    public bool autoPick { get; private set; }

    public void Purge()
    {
      this.drops.RemoveWhere(o => o.willDispose || o.isDisposed);
    }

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
      this.autoPick = BrigeAutoFight.GetAutoPickDrop();
      this.update_auto(now);
    }

    private void update_auto(double now)
    {
      if (!this.autoPick || now < this._picktime)
        return;
      // Limits scanning to once per second: a scan at 10.0 blocks the next one until 11.0.
      this._picktime = now + 1.0;
      // Both sets are rebuilt from scratch, so entries from the previous scan do not make Check
      // reject a drop on this one.
      this.drops.Clear();
      this._autos.Clear();
      foreach (IEntity entity in EntityManager.everyOne)
      {
        if (entity is IModelEntity m && this.Check(m, DropCheckMode.SelfOnly) && this.Check(m, DropCheckMode.Auto))
        {
          this._autos.Add(m);
          this.drops.Add(m);
        }
      }
      // Picking runs over the collected set only after the scan of all entities has finished.
      foreach (IModelEntity auto in this._autos)
        ((Aux_Drop) auto.data).Pick(this._entity);
    }
  }
}
