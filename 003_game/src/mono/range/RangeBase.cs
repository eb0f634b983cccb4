using game.mono.area;
using game.mono.data;
using pure.utils.mathTools;
using UnityEngine;

namespace game.mono.range {
  //游戏中的几种 range
  public abstract class RangeBase {
    //shape
    public RangeMode mode;
    public EventArea_Dll area;
    public float radius;


    //从范围内随机一个目标
    public Vector3 GetRandomPosition(Vector3 center) {
      if (mode == RangeMode.Area && area) return area.GetRandomPosition();

      var orien = 360 * Random.value;
      var dist = VectorMath.Rotate(Vector3.forward, orien) * Random.value * radius;
      return center + dist;
    }

    //某个位置是否在区域内
    public bool InRange(Vector3 position, Vector3 center) {
      return mode == RangeMode.Round
        ? (position - center).ToVec2().sqrMagnitude < radius.Sqr()
        : area && area.InRange(position);
    }

    //例如monster trigger range,aoi range等
    public Rect GetQTreeDetectRect(Vector3 center) {
      return mode == RangeMode.Round
        ? new Rect(center.ToVec2() - Vector2.one * radius, Vector2.one * radius * 2)
        : area ? area.bounds : new Rect(center.ToVec2(), Vector2.zero);
    }


    //编辑器中使用的一些画图功能
    public virtual void DrawGizmo(Transform transform) {
      DrawGizmo(transform, Color.red);
    }


    public void DrawGizmo(Transform transform, Color color) {
#if UNITY_EDITOR
      if (mode == RangeMode.Round)
        RangeDrawer.DrawRound(transform, color, radius);
      else if (area != null)
        RangeDrawer.DrawArea(area, color);
#endif
    }
  }
}
