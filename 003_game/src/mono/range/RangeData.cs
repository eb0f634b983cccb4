/*
 * Serializable range types built on RangeBase: a plain one, a guide range whose GuideType defaults
 * to Map, and an NPC range carrying a usage.
 */
using game.mono.area;
using JetBrains.Annotations;
using pure.utils.mathTools;
using UnityEngine;

namespace game.mono.range {
  /// <summary>
  /// 范围数据
  /// </summary>
  [System.Serializable]
  public class Range_Data : RangeBase { }


  [System.Serializable]
  public class Range_Guide : RangeBase {
    public GuideType type = GuideType.Map;
  }

  [System.Serializable]
  public class Range_Npc : RangeBase {
    public NpcRangeUsage usage;
  }
}
