/*
 * A two-channel time-scale value, plus a list that combines timed overrides into one current
 * scale. TimeScale holds c0 and c1 with component-wise arithmetic and tolerance-based equality.
 * Its helpers pick a channel by TimeScaleType flags and advance a scaled clock. TimeScaleList
 * keeps TimeScaleData entries in a pooled list under a lock, and GetScale drops expired entries
 * and takes the component-wise minimum of the rest, at most once per frame number. Disposing the
 * list, or finalizing it, returns its storage to the pool.
 */
using System;
using System.Collections.Generic;

namespace pure.utils.timeScale
{
  /// <summary>
  /// 时间速度缩放
  /// </summary>
  public struct TimeScale
  {
    public static TimeScale zero { get { return new TimeScale(0.0f, 0.0f); } }

    public static TimeScale one { get { return new TimeScale(1.0f, 1.0f); } }

    /// <summary>
    /// Each channel takes the smaller value. For example, (0.5,1) and (1,0.2) give (0.5,0.2).
    /// </summary>
    public static TimeScale Min(TimeScale a, TimeScale b) { return (new TimeScale(Math.Min(a.c0, b.c0), Math.Min(a.c1, b.c1))); }

    public TimeScale(float a = 1.0f, float m = 1.0f) { c0 = a; c1 = m; }
    public TimeScale(float a = 1.0f){  c0 = a;c1 = 1f; }

    /// <summary>
    /// 动画
    /// </summary>
    public float c0;

    /// <summary>
    /// 主角
    /// </summary>
    public float c1;

    /// <summary>
    /// Key 0 maps to c0, and every other key, negatives included, maps to c1.
    /// </summary>
    public float this[int key]
    {
      get { return key == 0 ? c0 : c1; }
      set
      {
        if (key == 0)
          c0 = value;
        else
          c1 = value;
      }
    }

    public static TimeScale operator +(TimeScale a, TimeScale b) { return (new TimeScale(a.c0 + b.c0, a.c1 + b.c1)); }
    public static TimeScale operator -(TimeScale a, TimeScale b) { return (new TimeScale(a.c0 - b.c0, a.c1 - b.c1)); }
    public static TimeScale operator -(TimeScale a) { return (new TimeScale(-a.c0, -a.c1)); }
    public static TimeScale operator *(TimeScale a, float d) { return (new TimeScale(a.c0 * d, a.c1 * d)); }
    public static TimeScale operator *(float d, TimeScale a) { return (new TimeScale(a.c0 * d, a.c1 * d)); }
    public static TimeScale operator *(TimeScale a, TimeScale d) { return (new TimeScale(a.c0 * d.c0, a.c1 * d.c1)); }
    public static TimeScale operator /(TimeScale a, float d) { return (new TimeScale(a.c0 / d, a.c1 / d)); }
    public static TimeScale operator /(TimeScale a, TimeScale d) { return (new TimeScale(a.c0 / d.c0, a.c1 / d.c1)); }

    /// <summary>
    /// Channels count as equal when they differ by less than 1e-6, and both Equals overloads use
    /// the same tolerance.
    /// </summary>
    public static bool operator ==(TimeScale lhs, TimeScale rhs) { return (Math.Abs(rhs.c0 - lhs.c0) < 1e-6f && Math.Abs(rhs.c1 - lhs.c1) < 1e-6f); }
    public static bool operator !=(TimeScale lhs, TimeScale rhs) { return (!(lhs == rhs)); }

    public bool Equals(TimeScale other) { return (Math.Abs(c0 - other.c0) < 1e-6f && Math.Abs(c1 - other.c1) < 1e-6f); }

    public override string ToString() { return ("TimeScale(" + c0 + ":" + c1 + ")"); }

    public override bool Equals(object other) { return (other is TimeScale && Math.Abs(c0 - ((TimeScale)other).c0) < 1e-6f && Math.Abs(c1 - ((TimeScale)other).c1) < 1e-6f); }
    public override int GetHashCode() { return c0.GetHashCode() ^ (c1.GetHashCode() << 2); }

    /// <summary>
    /// Returns the scaled delta, and prevTime and totalPass are updated in place.
    /// </summary>
    public double CalcTime(double now, TimeScaleType type, ref double prevTime, ref double totalPass)
    {
      float delta;
      CalcTime(now, type, ref prevTime, ref totalPass, out delta);
      return (delta);
    }

    public void CalcTime(double now, TimeScaleType type, ref double prevTime, ref double totalPass, out float delta)
    {
      var scale = GetScale(type);

      // Real time since prevTime times the chosen channel, after which prevTime moves to now. For
      // example, prevTime 10, now 10.5 and scale 2 give a delta of 1, which is added to totalPass.
      delta = (float)(now - prevTime) * scale;
      prevTime = now;
      totalPass += delta;
    }

    public float GetScale(TimeScaleType scaleType)
    {
      // Animation is checked first, so when both flags are set c0 wins. With neither flag set the
      // result is 1.
      if((scaleType & TimeScaleType.Animation) != 0)
        return c0;

      if((scaleType & TimeScaleType.BulletFly) != 0)
        return c1;

      return 1f;
    }

    /// <summary>
    /// Sets each flagged channel and returns a copy. Since this is a struct, the change only
    /// persists when it is called on a variable.
    /// </summary>
    public TimeScale SetScale(TimeScaleType type, float scale)
    {
      if((type & TimeScaleType.Animation)!= 0)
         c0 = scale;
      if((type & TimeScaleType.BulletFly) != 0)
        c1 = scale;

      return this;
    }
  }

  /// <summary>
  /// 时间压缩列表
  /// </summary>
  public class TimeScaleList : IDisposable
  {
    /// <summary>
    /// Borrowed from ListPool and given back in do_dispose, after which the field is null.
    /// </summary>
    private List<TimeScaleData> _list = memory.ListPool<TimeScaleData>.Get();
    private readonly object _root = new object();
    /// <summary>
    /// Frame of the last cache refresh. long.MinValue makes the first GetScale compute a value.
    /// </summary>
    private long _frame = long.MinValue;
    private TimeScale _scale;

    private bool _disposed;

    public void Add(TimeScaleData value) { lock(_root) { _list.Add(value); } }
    public void Clear() { lock(_root) { _list.Clear(); } }

    void cache(double now, long frame)
    {
      // Only the first call for a frame number recomputes. Entries added or expiring later in that
      // frame take effect on the next frame number.
      if(_frame == frame) return;
      _frame = frame;
      _scale = TimeScale.one;
      // The loop walks backwards so that RemoveAt doesn't shift entries it hasn't visited yet.
      // Because it starts from one, an empty list gives TimeScale.one and no channel can go above
      // 1.
      for(var i = _list.Count - 1; i >= 0; --i)
      {
        var data = _list[i];
        if(now >= data.duetime) _list.RemoveAt(i);
        else _scale = TimeScale.Min(_scale, data.scale);
      }
    }

    public TimeScale GetScale(double now, long frame)
    {
      lock(_root)
      {
        cache(now, frame);
        return (_scale);
      }
    }

    /// <summary>
    /// Removes the last entry whether or not it has expired, and does nothing when the list is
    /// empty.
    /// </summary>
    public void Pop()
    {
      lock(_root)
      {
        var index = _list.Count - 1;
        if(index >= 0) _list.RemoveAt(index);
      }
    }

    private void do_dispose()
    {
      lock(_root)
      {
        // The flag makes Dispose and the finalizer release the list at most once.
        if(_disposed) return;
        _disposed = true;

        if(_list != null)
        {
          memory.ListPool<TimeScaleData>.Release(_list);
          _list = null;
        }
      }
    }

    ~TimeScaleList() { do_dispose(); }
    public void Dispose()
    {
      do_dispose();
      // The list has already been released, so the finalizer is skipped.
      GC.SuppressFinalize(this);
    }
  }
}
