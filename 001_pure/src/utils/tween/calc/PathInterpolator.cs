/*
 * Moves a Vector3 along waypoints as straight segments or as a Catmull-Rom curve, with time 0..1
 * spread over the segments by length. Assigning waypoints precomputes _weights, each segment's
 * share of the length, along with totalDistance. Sampling finds the segment for a time with
 * calc_path_index, turns the time into a fraction within that segment and evaluates the line or
 * curve. Set pathType before waypoints, because the weights are computed on assignment.
 */
using System.Collections.Generic;
using UnityEngine;

namespace pure.utils.tween.calc
{
  public class PathInterpolator : Interpolator<Vector3>
  {
    public EasePathType pathType;
    private IList<Vector3> _waypoints;
    private float[] _weights;

    public float totalDistance { get; private set; }
    /// <summary>
    /// Segment index found by the last Interpolate call.
    /// </summary>
    public int pathIndex { get; private set; }

    public IList<Vector3> waypoints
    {
      get { return _waypoints; }
      set
      {
        _waypoints = value;
        if (_waypoints != null)
          preset_waypoint();
      }
    }

    public Vector3 start { get { return (_waypoints[0]); } }
    public Vector3 destiny { get { return (_waypoints[_waypoints.Count - 1]); } }

    public override Vector3 Add(Vector3 lhs, Vector3 rhs)
    {
      return rhs;
    }
    /// <summary>
    /// startValue and endValue are ignored; only time and the stored waypoints matter.
    /// </summary>
    public override Vector3 Interpolate(Vector3 startValue, Vector3 endValue, float time)
    {
      return pathType == EasePathType.CATMULLROM
        ? sample_curves(time)
        : sample_lines(time);
    }

    public Vector3 Interpolate(float time)
    {
      return Interpolate(_waypoints[0], _waypoints[_waypoints.Count - 1], time);
    }

    public void Sample(float t, out int idx, out float w){
      calc_path_index(t, out idx, out w);
    }

    public void Sample(float t, out int idx)
    {
      float sumWeight;
      calc_path_index(t, out idx, out sumWeight);
    }

    public void Sample(float t, out int idx, out Vector3 p)
    {
      float sumWeight;
      calc_path_index(t, out idx, out sumWeight);
      // Fraction within segment idx; a zero-weight segment gives 0.
      t = _weights[idx] > 0f ? (t - sumWeight) / _weights[idx] : 0f;
      var count = _waypoints.Count - 1;
      var lhs = _waypoints[Range(idx, count)];
      var rhs = _waypoints[Range(idx + 1, count)];
      p = lhs + (rhs - lhs) * t;
    }

    private Vector3 sample_lines(float time)
    {
      int index;
      float sumWeight;
      calc_path_index(time, out index, out sumWeight);

      pathIndex = index;

      // For example, weights {0.25,0.75,0} and time 0.5 give index 1 and sumWeight 0.25, so t =
      // (0.5-0.25)/0.75 = 1/3.
      float t = _weights[index] > 0f ? (time - sumWeight) / _weights[index] : 0f;

      int count = _waypoints.Count - 1;
      var lhs = _waypoints[Range(index, count)];
      var rhs = _waypoints[Range(index + 1, count)];
      return lhs + (rhs - lhs) * t;
    }

    private Vector3 sample_curves(float time)
    {
      int index;
      float sumWeight;
      calc_path_index(time, out index, out sumWeight);

      pathIndex = index;

      float t = _weights[index] > 0f ? (time - sumWeight) / _weights[index] : 0f;

      int count = _waypoints.Count - 1;
      // Range clamps neighbours before the first point and after the last one, so the end segments
      // reuse the end point as their outer control point.
      var v0 = _waypoints[Range(index - 1, count)];
      var v1 = _waypoints[Range(index, count)];
      var v2 = _waypoints[Range(index + 1, count)];
      var v3 = _waypoints[Range(index + 2, count)];
      return calmullrom(v0, v1, v2, v3, t);
    }

    /// <summary>
    /// Accumulates weights until time falls inside a segment. The last scanned weight is never
    /// added, so time 1 lands in that segment with t = 1 and larger times extrapolate past it. With
    /// a single waypoint, index 0 is returned.
    /// </summary>
    private void calc_path_index(float time, out int pindex, out float sumWeight)
    {
      int index = 0;
      float sum = .0f;
      for (int i = 0, n = _weights.Length - 1; i < n; i++)
      {
        index = i;
        if (time < sum + _weights[i]) break;
        if (i != n - 1)
          sum += _weights[i];
      }

      pindex = index;
      sumWeight = sum;
    }

    private void preset_waypoint()
    {
      // Two or fewer waypoints always get straight-line weights.
      if (pathType == EasePathType.LINE || _waypoints.Count <= 2)
        calc_straightline();
      else
        calc_curvse();
    }

    /// <summary>
    /// Reuses the array when it is long enough, and otherwise allocates one slot per waypoint.
    /// </summary>
    private float[] get_weights() { return (_weights == null || _weights.Length < _waypoints.Count) ? _weights = new float[_waypoints.Count] : _weights; }

    // 直线
    private void calc_straightline()
    {
      int count = _waypoints.Count;
      _weights = get_weights();
      float sum = .0f;
      for (int i = 0, n = count - 1; i < n; i++)
      {
        _weights[i] = Vector3.Distance(_waypoints[i], _waypoints[i + 1]);
        sum += _weights[i];
      }

      totalDistance = sum;
      // Scales the weights so they sum to 1, or leaves them all zero when every point coincides.
      // The last slot is 0 because no segment follows it.
      sum = sum > 0f ? 1.0f / sum : 0f;
      for (int i = 0, n = count - 1; i < n; i++)
      {
        _weights[i] *= sum;
      }
      _weights[count - 1] = .0f;
    }

    // 曲线
    private void calc_curvse()
    {
      int count = _waypoints.Count;
      _weights = get_weights();
      float sum = .0f;
      for (int i = 0, n = count - 1; i < n; i++)
      {
        _weights[i] = 0;

        var v0 = _waypoints[Range(i - 1, n)];
        var v1 = _waypoints[Range(i, n)];
        var v2 = _waypoints[Range(i + 1, n)];
        var v3 = _waypoints[Range(i + 2, n)];

        var prev = calmullrom(v0, v1, v2, v3, .0f);
        // Approximates the curve's length with a 20-step polyline. Step j = 0 adds nothing, since
        // prev starts at t = 0.
        for (int j = 0; j <= 20; j++)
        {
          Vector3 pos = calmullrom(v0, v1, v2, v3, j / 20.0f);
          _weights[i] += (Vector3.Distance(pos, prev));
          prev = pos;
        }
        sum += _weights[i];
      }

      totalDistance = sum;

      sum = sum > 0f ? 1.0f / sum : 0f;
      for (int i = 0, n = count - 1; i < n; i++)
      {
        _weights[i] *= sum;
      }
      _weights[count - 1] = .0f;
    }

    /// <summary>
    /// Clamps an index to [0, max], with every index giving 0 when max is 0. For example,
    /// Range(-1,4) = 0 and Range(5,4) = 4.
    /// </summary>
    private static int Range(int t, int max)
    {
      if (t < 0 || max <= 0) return (0);
      return (t > max) ? max : t;
    }

    /// <summary>
    /// Uniform Catmull-Rom between p1 and p2: with alpha 0.5, t = 0 gives p1 and t = 1 gives p2.
    /// </summary>
    private static Vector3 calmullrom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t, float alpha = 0.5f)
    {
      return (alpha * (2 * p1 + (-p0 + p2) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t * t + (-p0 + 3 * p1 - 3 * p2 + p3) * t * t * t));
    }
  }
}
