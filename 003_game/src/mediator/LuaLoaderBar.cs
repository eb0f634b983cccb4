/*
 * Connects a loading progress bar to a Lua table. The constructor casts the table to ILuaBar and
 * calls its onInit. Each Update sums the registered IProgressable units into current and total
 * values and passes them to the Lua onUpdate, together with a speed from DownloadSpeed. Error and
 * SetPhase forward to Lua and log any exception it throws, while Update lets exceptions through.
 * Dispose calls onDestroy and disposes the Lua side once. Clear resets the speed and the units but
 * keeps the Lua side.
 */
using System;
using System.Collections.Generic;
using game.ui;
using pure.net;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;
using XLua;

namespace game.mediator
{
  public class LuaLoaderBar : UIRendererBase, IProgressBar
  {
    private ILuaBar _lua;
    protected override Transform renderRoot { get; }
    private readonly List<IProgressable> _units = new List<IProgressable>();
    private readonly DownloadSpeed _speeder = new DownloadSpeed();

    public LuaLoaderBar(GameObject go, LuaTable lua)
    {
      renderRoot = go.transform;
      _lua = lua.Cast<ILuaBar>();
      _lua.onInit(this);
    }

    public void Start(IProgressable unit)
    {
    }

    public void Add(IProgressable unit)
    {
      if (_units == null) { return; }
      // Duplicates are ignored, so a unit added twice is counted once in Update's sums.
      if (!_units.Contains(unit)) { _units.Add(unit); }
    }

    public void Remove(IProgressable unit)
    {
      if (_units == null) { return; }
      _units.Remove(unit);
    }

    public void Error(IProgressable unit)
    {
      try
      {
        _lua.onError(this, unit.description);
      }
      catch (Exception e)
      {
        GlobalLogger.Error(e);
      }
    }

    public void Error(string message)
    {
      try
      {
        _lua.onError(this, message);
      }
      catch (Exception e)
      {
        GlobalLogger.Error(e);
      }
    }

    public void Update()
    {
      float total = 0;
      float current = 0;
      // Example: units at 30 of 100 and 50 of 50 give current 80 and total 150, and an empty list
      // sends 0 and 0.
      for (int i = 0; i < _units.Count; i++)
      {
        total += _units[i].totalValue;
        current += _units[i].currentValue;
      }
      _speeder.Update(current, total);
      _lua.onUpdate(this, current, total, _speeder.speed);
    }

    public void SetPhase(int phase)
    {
      try
      {
        _lua.setPhase(this, phase);
      }
      catch (Exception e)
      {
        GlobalLogger.Error(e);
      }
    }

    public void Clear()
    {
      _speeder.Clear();
      _units.Clear();
    }

    public void Dispose()
    {
      // Setting _lua to null makes a later Dispose skip the Lua calls and only clear the units.
      if (_lua != null)
      {
        _lua.onDestroy(this);
        _lua.Dispose();
        _lua = null;
      }
      _units.Clear();
    }

    public bool visible { get; set; }

    public override string ToString()
    {
      return $"LuaLoaderBar {GameObjectUtils.GetFullPath(renderRoot, null)}";
    }
  }
}
