/*
 * Base for fog-of-war mask calculators. Calculate chooses a path by whether the map data is
 * pregenerated, and subclasses supply both the realtime calculation and Release.
 */
using System;

namespace game.mono.fow.calc
{
  internal abstract class MaskCalcluatorBase
  {
    public void Calculate(FowFieldData field, core.FowMap map)
    {
      if (map.mapData.isPregeneration)
      {
        UsePregenerationDataCalculate(field, map);
      }
      else
      {
        RealtimeCalculate(field, map);
      }
    }

    private void UsePregenerationDataCalculate(FowFieldData field, core.FowMap map)
    {
      throw new NotImplementedException("not implete the use pre-generated fov data");
    }

    protected abstract void RealtimeCalculate(FowFieldData field, core.FowMap map);

    public abstract void Release();
  }
}
