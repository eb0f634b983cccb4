/*
 * Each rebirth area adds itself to a shared static list on Awake and leaves it on destroy.
 * GetNearestPoint is exposed to Lua. It draws one random point from each area's range around its
 * transform and returns the point closest to the entity. It returns Vector3.zero for an unknown
 * entity, and the entity's own position when no areas exist.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.manager;
using game.mono.range;
using game.physic;
using pure.lua;
using UnityEngine;

namespace game.mono.data
{
  public abstract class RebirthArea_Dll : MonoBehaviour
  {
    private static List<RebirthArea_Dll> rebirthList = new List<RebirthArea_Dll>();

    public Range_Data range;

    protected void Awake()
    {
      rebirthList.Add(this);
    }

    protected void OnDestroy()
    {
      rebirthList.Remove(this);
    }

    [LuaNameSpace]
    public static Vector3 GetNearestPoint(long entityId)
    {
      var en = EntityManager.Find<IModelEntity>(entityId);
      if (en == null) return Vector3.zero;
      var result = en.position;
      var pos = en.position;
      var currentDist = float.PositiveInfinity;
      for (int i = 0; i < rebirthList.Count; i++)
      {
        var rebirth = rebirthList[i];
        // Each area offers a random point, so the chosen area and point can change between calls.
        var rbPos = rebirth.range.GetRandomPosition(rebirth.transform.position);
        var dis = (rbPos - pos).sqrMagnitude;
        if (dis < currentDist)
        {
          currentDist = dis;
          result = rbPos;
        }
      }
      return result;
    }

  }
}
