using game.mono.fow.core;
using UnityEngine;

namespace game.mono.fow.calc
{
  /// <summary>
  /// Clears the cells in the field's radius, then lets every obstacle cell cast its shadow.
  /// </summary>
  internal abstract class FOVCalculator : MaskCalcluatorBase
  {
    protected override void RealtimeCalculate(FowFieldData field, FowMap map)
    {
      var centX = (int)(field.position.x * map.invDeltaX);
      var centZ = (int)(field.position.z * map.invDeltaX);
      var r = Mathf.CeilToInt(field.radius * map.invDeltaX);
      var r2 = field.radiusSquare * map.invDeltaX * map.invDeltaX;
      for (var y = centZ - r; y <= centZ + r; y++)
      for (var x = centX - r; x <= centX + r; x++)
      {
        if ((x - centX) * (x - centX) + (y - centZ) * (y - centZ) <= r2) map.SetInvisible(x, y, false);
      }
      for (var y = centZ - r; y <= centZ + r; y++)
      for (var x = centX - r; x <= centX + r; x++)
      {
        if (map.IsObstacle(x, y)) RayCast(map, new FowMapPos(x, y), centX, centZ, field);
      }
    }

    protected abstract void RayCast(FowMap map, FowMapPos pos, int centX, int centZ, FowFieldData field);

    /// <summary>
    /// Hides the cells on the line from (x0,y0) to (x1,y1), the first one excluded, that lie
    /// inside the radius around the centre.
    /// </summary>
    protected void SetInvisibleLine(FowMap map, int x0, int y0, int x1, int y1, int centX, int centZ, float radiusSquare)
    {
      int dx = Mathf.Abs(x1 - x0), dy = -Mathf.Abs(y1 - y0);
      int sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1, err = dx + dy;
      var r2 = radiusSquare * map.invDeltaX * map.invDeltaX;
      while (x0 != x1 || y0 != y1)
      {
        var e2 = 2 * err;
        if (e2 >= dy) { err += dy; x0 += sx; }
        if (e2 <= dx) { err += dx; y0 += sy; }
        if ((x0 - centX) * (x0 - centX) + (y0 - centZ) * (y0 - centZ) <= r2) map.SetInvisible(x0, y0, true);
      }
    }

    public override void Release()
    {
    }
  }
}
