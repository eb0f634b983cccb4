/*
 * Tests whether targets fall inside a detection shape (a round area, a sector or a line) with a
 * given radius, angle, thickness, rotation and offset, all measured on the horizontal plane.
 * SightAgent holds the viewer's position, facing and body radius. The public InSight and
 * GetInsight calls feed into in_sight. in_sight moves the viewer by the rotated offset, flattens
 * both heights and dispatches on the shape. When a target's own body misses, the physic cylinders
 * of an IModelEntity are tried, but only those whose work flags share a bit with the requested
 * SightWork. The GetInsight search overloads and GetEnityOnSegment first pull candidates from an
 * AOI rectangle query and then filter them.
 */
using System;
using System.Collections.Generic;
using game.ai.entity;
using game.manager;
using game.mono.data;
using game.physic;
using JetBrains.Annotations;
using pure.lua;
using pure.refactor;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;
using XLua;
using Math = System.Math;

namespace game.mono.range {
  /// <summary>
  /// Value snapshot of an entity used as either side of a sight test; copying it lets in_sight
  /// flatten heights without touching the caller's data.
  /// </summary>
  public struct SightAgent {
    //对方的左右
    public Vector3 pos;
    public float orient;
    public float radius;

    public static SightAgent Agent(IModelEntity e) {
      return new SightAgent {pos = e.position, orient = e.orientation, radius = e.radius};
    }

    /// <summary>
    /// Movables that are not IRotatable keep orient at 0, so their sight faces the unrotated
    /// forward direction.
    /// </summary>
    public static SightAgent Agent(IMovable e) {
      var agent = new SightAgent {pos = e.position, radius = e.radius};

      if (e is IRotatable rot)
        agent.orient = rot.orientation;
      return agent;
    }
  }

  [Serializable, SerializeStruct, LuaCallCSharp, GCOptimize]
  [LuaNameSpace]
  public struct SightData {
    /// <summary>
    /// Tolerance for the field-by-field float comparisons in Equals and the == operator;
    /// differences below 1e-7 count as equal.
    /// </summary>
    private const float EPSILON = 0.0000001f; //float的精度

    //判定类型
    public SightShape type;

    //检查范围
    public float radius;

    //角度
    public float angle;

    //检查厚度
    public float thickness;

    //起始朝向
    public float rotate;

    //偏移量
    public Vector3 offset;


    #region equality

    [BlackList]
    public bool Equals(SightData rhs) {
      return type == rhs.type
             && Mathf.Abs(radius - rhs.radius) < EPSILON
             && Mathf.Abs(thickness - rhs.thickness) < EPSILON
             && Mathf.Abs(angle - rhs.angle) < EPSILON
             && Mathf.Abs(rotate - rhs.rotate) < EPSILON
             && offset == rhs.offset;
    }

    [BlackList]
    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (obj is SightData) {
        var rhs = (SightData) obj;
        return Equals(rhs);
      }

      return false;
    }

    /// <summary>
    /// Mixes the shape and each field with the multiplier 397 inside unchecked, so integer overflow
    /// wraps instead of throwing.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        var hashCode = (int) type;
        hashCode = (hashCode * 397) ^ radius.GetHashCode();
        hashCode = (hashCode * 397) ^ thickness.GetHashCode();
        hashCode = (hashCode * 397) ^ angle.GetHashCode();
        hashCode = (hashCode * 397) ^ offset.GetHashCode();
        hashCode = (hashCode * 397) ^ rotate.GetHashCode();
        return hashCode;
      }
    }

    public static bool operator ==(SightData lhs, SightData rhs) {
      return lhs.type == rhs.type
             && Mathf.Abs(lhs.angle - rhs.angle) < EPSILON
             && Mathf.Abs(lhs.radius - rhs.radius) < EPSILON
             && Mathf.Abs(lhs.thickness - rhs.thickness) < EPSILON
             && Mathf.Abs(lhs.rotate - rhs.rotate) < EPSILON
             && lhs.offset == rhs.offset;
    }

    public static bool operator !=(SightData lhs, SightData rhs) {
      return !(lhs == rhs);
    }

    #endregion

    #region operator

    /// <summary>
    /// Scales only the radius; type, angle, thickness and offset carry over, and the constructor
    /// sets rotate to 0.
    /// </summary>
    public static SightData operator *(SightData a, float d) {
      return new SightData(a.type, a.radius * d, a.angle, a.thickness, a.offset);
    }

    #endregion

    #region type detection

    [BlackList]
    public static bool OnSegment(in Vector3 src, in Vector3 dst, float thickness, Vector3 p, float radius) {
      var pp = new Vector2(p.x, p.z);
      var src2 = src.ToVec2();
      var dst2 = dst.ToVec2();

      var t = VectorMath.Dot(pp - src2, dst2 - src2) / (dst2 - src2).sqrMagnitude;
      if (t <= 0) return (pp - src2).sqrMagnitude < radius.Sqr();
      if (t >= 1) return (pp - dst2).sqrMagnitude < radius.Sqr();

      var dp = (pp - (src2 + t * (dst2 - src2))).sqrMagnitude;
      return dp < (radius + thickness * 0.5f).Sqr();
    }

    [BlackList]
    public static bool OnSegment(Vector3 src, Vector3 dst, float thickness, IMovable o, SightWork work) {
      //自身
      if (OnSegment(in src, in dst, thickness, o.position,
        o.radius))
        return true;

      //cast the collides
      if (!(o is IModelEntity me)) return false;

      var phy = me.physic;

      if (phy == null || phy.cylinders == null || phy.cylinders.Count == 0)
        return false;

      var col = phy.cylinders;
      for (var i = 0; i < col.Count; i++) {
        var wall = col[i];
        if (((wall.work & work) == 0 || !OnSegment(in src, in dst, thickness, wall.position,
          wall.radius))) continue;

        return true;
      }

      return false;
    }

    /// <summary>
    /// 线段上的敌人
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="thickness"></param>
    /// <param name="dst"></param>
    /// <param name="work"></param>
    [BlackList]
    public static void GetEnityOnSegment<T>(Vector3 from, Vector3 to, float thickness, List<T> dst, SightWork work)
      where T : class, IMovable {
      // Does nothing without a scene AOI; matches are appended to dst, which is not cleared first.
      var aoi = SceneCenter.aoi;
      if (aoi == null) return;
      var detectDist = Math.Min(from.x, to.x);
      var detectDistz = Math.Min(from.z, to.z);
      var detectDsitxx = Math.Max(from.x, to.x);
      var detectDistzz = Math.Max(from.z, to.z);

      // Axis-aligned box spanning the segment's x and z extents, grown by thickness so bodies
      // beside the segment are still fetched as candidates.
      var rect = new Rect(detectDist, detectDistz, detectDsitxx - detectDist, detectDistzz - detectDistz);

      rect = RectMath2F.Extend(rect, thickness, thickness);

      // Pooled candidate list, returned by the using declaration when the method exits.
      using var list = new RecycleListVO<T>();
      var lst = list.list;

      aoi.GetObjectInArea(in rect, lst);
      for (var i = 0; i < lst.Count; i++) {
        var en = lst[i];
        if (OnSegment(from, to, thickness, en, work))
          dst.Add(en);
      }
    }

    /// <summary>
    /// A detect B
    /// </summary>
    /// <param name="sight"></param>
    /// <param name="a"></param>
    /// <param name="b"></param>
    private static bool detect_line(in SightData sight, in SightAgent a, in SightAgent b) {
      var pa = a.pos.ToVec2();
      var pb = b.pos.ToVec2();
      // Reach is the sight radius plus both body radii, e.g. 5 + 1 + 1 = 7; a target beyond that
      // is rejected before the segment math.
      var r = sight.radius + a.radius + b.radius;

      if ((pb - pa).sqrMagnitude > r.Sqr()) return false;

      // End of the sight line, r units out from the viewer along its facing plus the sight's own
      // rotate.
      var tip = (VectorMath.Rotate(Vector3.forward, a.orient + sight.rotate) * r).ToVec2() + pa;

      var d = VectorMath.SqrDistanceToSegment(pb, pa, tip);
      // Hit when b's centre lies within half the line thickness plus b's radius of the segment
      // from the viewer to the tip.
      return d <= (sight.thickness * 0.5f + b.radius).Sqr();
    }


    private static bool detect_sector(in SightData sight, in SightAgent a, in SightAgent b) {
      var halfAngle = sight.angle;
      var r = sight.radius + a.radius + b.radius;
      // angle is the full spread and is halved before it goes to InSector, so 60 covers 30 degrees
      // each side of the facing.
      return VectorMath.InSector(b.pos, in a.pos, a.orient + sight.rotate,
        halfAngle * 0.5f, r);
    }

    private static bool detect_circle(in SightData sight, in SightAgent a, in SightAgent b) {
      var r = sight.radius + a.radius + b.radius;
      // Round test: centres closer than the summed reach, e.g. radius 5 with body radii 0.5 and
      // 0.5 detects up to 6 units away.
      return (a.pos - b.pos).ToVec2().sqrMagnitude <= r.Sqr();
    }

    private static Vector3 pan(Vector3 a, float orient, Vector3 off) {
      // Rotates the local offset by the viewer's facing before adding it, so an offset stays fixed
      // relative to where the viewer looks; a zero offset skips the rotation.
      return off == Vector3.zero ? a : a + VectorMath.Rotate(off, orient);
    }

    /// <summary>
    /// The offset moves only the viewer; heights are zeroed on local copies. A type value outside
    /// the three shapes throws ArgumentOutOfRangeException.
    /// </summary>
    private static bool in_sight(in SightData sight, in SightAgent a, in SightAgent b) {
      var pa = a;
      var pb = b;
      pa.pos = pan(a.pos, a.orient, sight.offset);

      pa.pos.y = 0;
      pb.pos.y = 0;

      return sight.type switch {
        SightShape.Round => detect_circle(in sight, pa, pb),
        SightShape.Sector => detect_sector(in sight, pa, pb),
        SightShape.Line => detect_line(in sight, pa, pb),
        _ => throw new ArgumentOutOfRangeException()
      };
    }

    private static bool in_sight(in SightData sight, in SightAgent a, IMovable o, SightWork work) {
      // The target is tested with orient 0; the shapes here use only its position and radius.
      var tmp = new SightAgent {pos = o.position, radius = o.radius};
      if (in_sight(in sight, in a, in tmp))
        return true;

      //cast the all collides
      if (!fetch_walls(o, out var col)) return false;

      for (var i = 0; i < col.Count; i++) {
        var wall = col[i];
        tmp.pos = wall.position;
        tmp.radius = wall.radius;
        if (((wall.work & work) != 0 && in_sight(in sight, in a, in tmp)))
          return true;
      }

      return false;
    }

    /// <summary>
    /// Returns true whenever an IModelEntity has a non-null cylinder list, even an empty one, in
    /// which case callers' loops simply do nothing.
    /// </summary>
    private static bool fetch_walls(IMovable m, out IList<CollideWall> walls) {
      walls = null;
      if (!(m is IModelEntity e)) return false;
      var physic = e.physic;
      if (physic == null) return false;
      walls = physic.cylinders;

      return walls != null;
    }

    /// <summary>
    /// Each source item is added at most once: the body hit uses continue and the first matching
    /// wall uses break. dst is appended to, not cleared.
    /// </summary>
    private static void get_insight_list<T>(in SightData sight, in SightAgent a, IList<T> src, ICollection<T> dst,
      SightWork work)
      where T : IMovable {
      var tmp = new SightAgent();
      for (var i = 0; i < src.Count; i++) {
        var en = src[i];
        tmp.pos = en.position;
        tmp.radius = en.radius;
        if (in_sight(in sight, in a, tmp)) {
          dst.Add(en);
          continue;
        }

        //cast the all collides
        if (!fetch_walls(en, out var col)) continue;

        for (var j = 0; j < col.Count; j++) {
          var wall = col[j];
          tmp.pos = wall.position;
          tmp.radius = wall.radius;
          if ((wall.work & work) == 0 || !in_sight(in sight, in a, tmp)) continue;

          dst.Add(en);
          break;
        }
      }
    }

    #endregion

    #region public api

    /// <summary>
    /// rotate always starts at 0 in both constructors; set the field afterwards to turn the shape.
    /// </summary>
    public SightData(SightShape t = SightShape.Round, float r = 5f, float a = 60f, float thick = 1f,
      Vector3 off = default) {
      type = t;
      radius = r;
      thickness = thick;
      angle = a;

      offset = off;
      rotate = 0;
    }

    /// <summary>
    /// The int is cast to SightShape without a check; an unmatched value makes in_sight and
    /// ToString throw later.
    /// </summary>
    public SightData(int t, float r = 5f, float a = 60f, float thick = 1f, Vector3 off = default) {
      type = (SightShape) t;
      radius = r;
      thickness = thick;
      angle = a;

      offset = off;
      rotate = 0;
    }

    [BlackList]
    public bool InSight(IModelEntity a, IModelEntity b, SightWork work = SightWork.CanSee) {
      // A null viewer throws while a null target is simply not seen; a viewer under the Blind buff
      // sees nothing, whatever the geometry.
      if (a == null) throw new Exception("sight data: a is null");
      if (b == null) return false;

      var aaa = SightAgent.Agent(a);
      if ((a.buffMode & BuffControlMode.Blind) != 0) return false;

      return in_sight(in this, in aaa, b, work);
    }

    [BlackList]
    public bool InSight(in SightAgent a, IMovable en, SightWork work = SightWork.CanSee) {
      return in_sight(in this, in a, en, work);
    }

    [BlackList]
    public void GetInsight<T>(in SightAgent a, IList<T> src, ICollection<T> dst, SightWork work)
      where T : IMovable {
      get_insight_list(in this, in a, src, dst, work);
    }

    [BlackList]
    public void GetInsight<T>(in SightSearch search, ICollection<T> to) where T : class, IMovable {
      var en = search.aoi;
      if (en == null) return;
      var origin = new Rect(search.agent.pos.ToVec2(), Vector2.zero);
      // The search half-size covers the agent's body, the sight radius and one extra unit, and it
      // is raised to searchRange if that is larger; e.g. 0.5 + 5 + 1 = 6.5 with searchRange 10
      // gives 10.
      var s = search.agent.radius + radius + 1;

      if (s < search.searchRange)
        s = search.searchRange;

      // Grows the zero-size rect at the agent by s * 2 through Extend to make the AOI query area.
      var rect = origin.Extend(s * 2, s * 2);
      using var list = new RecycleListVO<T>();
      var lst = list.list;

      en.GetObjectInArea(in rect, lst);
      get_insight_list(in this, in search.agent, lst, to, search.work);
    }

    [BlackList]
    public void GetInsight(in SightSearch search, ICollection<IModelEntity> to) {
      var en = search.aoi;
      if (en == null) return;
      var origin = new Rect(search.agent.pos.ToVec2(), Vector2.zero);
      var s = search.agent.radius + radius + 1;

      if (s < search.searchRange) s = search.searchRange;

      var rect = origin.Extend(s * 2, s * 2);
      using var list = new RecycleListVO<IModelEntity>();
      var lst = list.list;

      en.GetObjectInArea(in rect, lst);
      get_insight_list(in this, in search.agent, lst, to, search.work);
    }

    public override string ToString() {
      // Prints only the fields the shape uses: angle for sectors, thickness for lines.
      return type switch {
        SightShape.Round => $"SD(t:{type}), R:{radius}, OFF:{offset}",
        SightShape.Sector => $"SD(t:{type}), R:{radius}, A:{angle}, OFF:{offset}",
        SightShape.Line => $"SD(t:{type}), R:{radius}, TH:{thickness}, OFF:{offset}",
        _ => throw new ArgumentOutOfRangeException()
      };
    }

    #endregion
  }
}
