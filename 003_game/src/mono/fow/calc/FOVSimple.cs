/*
 * Ray step for a simple field of view. From a map cell it extends outward from the centre, by the
 * visible radius left in cell units, and passes that line to SetInvisibleLine.
 */
using UnityEngine;
using game.mono.fow.core;

namespace game.mono.fow.calc
{
  internal class FOVSimple : FOVCalculator
  {
    protected override void RayCast(FowMap map, FowMapPos pos, int centX, int centZ, FowFieldData field)
    {
      float max = field.radius * map.invDeltaX;
      var pt = new Vector2(pos.x - centX, pos.y - centZ);
      var m = pt.magnitude;
      // Cells at or beyond the radius return without marking anything.
      if (max - m <= 0)
        return;
      pt = pt.normalized * (max - m);
      var dx = pos.x + (int)pt.x;
      var dy = pos.y + (int)pt.y;
      SetInvisibleLine(map, pos.x, pos.y, dx, dy, centX, centZ, field.radiusSquare);
    }
  }
}
