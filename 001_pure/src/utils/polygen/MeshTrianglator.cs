/*
 * Triangulates a simple 2D polygon by ear clipping, producing triples of indices into the point
 * list captured at construction. Each constructor copies its input into a private Vector2 list,
 * and Vector3 and Vertex inputs are reduced to 2D through ToVec2. Triangulate(List<int>) does the
 * work, and the other two entry points wrap it with a pooled list to return either a flat index
 * array or Triangle structs. Area picks the winding order, Snip checks that a candidate ear is
 * convex and empty, and inside_triangle is the point-in-triangle test.
 */
using System;
using System.Collections.Generic;
using pure.utils.mathTools;
using UnityEngine;

namespace pure.utils.polygen
{
  public class MeshTrianglator
  {
    /// <summary>
    /// Axis-aligned box around the points; it is only set when Triangulate runs.
    /// </summary>
    public Rect bounds { get; private set; }
    private List<Vector2> _points;

    public MeshTrianglator(IEnumerable<Vector2> points)
    {
      _points = new List<Vector2>(points);
    }

    public MeshTrianglator(IList<Vector3> vs)
    {
      _points = new List<Vector2>(vs.Count);
      for(int i = 0; i < vs.Count; i++)
        _points.Add(vs[i].ToVec2());
    }

    public MeshTrianglator(IList<Vertex> vs)
    {
      _points = new List<Vector2>(vs.Count);
      for(int i = 0; i < vs.Count; i++)
        _points.Add(vs[i].ToVec().ToVec2());
    }

    public Triangle[] Caculate()
    {
      using(var res = new memory.RecycleListVO<int>())
      {
        var list = res.list;
        Triangulate(list);
        // Integer division drops any partial triple, and an empty result gives an empty array.
        Triangle[] arr = new Triangle[list.Count / 3];
        for(int i = 0; i < arr.Length; i++)
        {
          var t = new Triangle {a = list[i * 3], b = list[i * 3 + 1], c = list[i * 3 + 2]};
          arr[i] = t;
        }

        return arr;
      }
    }

    public int[] Triangulate()
    {
      using(var res = new memory.RecycleListVO<int>())
      {
        var indices = res.list;

        Triangulate(indices);
        // ToArray copies the indices out before the using block hands the pooled list back.
        return indices.ToArray();
      }
    }


    public void Triangulate(List<int> indices)
    {
      bounds = RectMath2F.CaculateBoundary(_points);

      // The caller's list is emptied first, so results never pile up across calls.
      indices.Clear();

      int n = _points.Count;
      if(n < 3)
        return;

      int[] V = new int[n];
      int v, nv, count;

      // V maps working slots to point indices. A positive signed area keeps input order, and
      // otherwise the order is reversed so that ears are always sought on a counter-clockwise
      // chain. For example, a clockwise quad gives V = {3,2,1,0}.
      if (0.0f < Area())
      {
        for (v = 0; v < n; v++)
        {
          V[v] = v;
        }
      }
      else
      {
        for (v = 0; v < n; v++)
        {
          V[v] = (n - 1) - v;
        }
      }

      nv = n;
      // count is a retry budget: 2*nv failed ear tests in a row end the method early, with the
      // triangles found so far left unreversed.
      count = 2 * nv;

      int u = 0;
      v = nv - 1;

      for (; nv > 2;)
      {
        if (count-- <= 0)
          return;

        // i, v and w are three consecutive slots that wrap to 0 past nv-1. The first pass uses i =
        // nv-1, v = 0 and w = 1.
        int i = v;
        if (nv <= i)
          i = 0;
        v = i + 1;

        if (nv <= v)
          v = 0;
        int w = v + 1;

        if (nv <= w)
          w = 0;

        // After an ear is cut, its middle slot is removed by shifting later slots left, nv shrinks
        // and the budget resets. The next pass starts from the vertex that followed it.
        if(Snip(i, v, w, nv, V))
        {
          int s, t;

          int na = V[i];
          int nb = V[v];
          int nc = V[w];
          indices.Add(na);
          indices.Add(nb);
          indices.Add(nc);

          ++u;
          s = v;
          for (t = v + 1; t < nv; t++)
          {
            V[s] = V[t];
            s++;
          }

          --nv;
          count = 2 * nv;
        }

        // u counts the ears that were cut, and the loop stops outright after 10000 of them.
        if(u > 10000)
          break;
      }

      // Reversing the flat list flips each triple's vertex order, and so the winding of every
      // triangle, as well as the order of the triangles.
      indices.Reverse();
    }


    /// <summary>
    /// Shoelace formula: half the sum of the cross products of consecutive points, wrapping from
    /// the last point to the first. For example, (0,0),(1,0),(0,1) gives 0.5.
    /// </summary>
    private float Area()
    {
      int n = _points.Count;
      float a = 0.0f;

      for (int i = n - 1, j = 0; j < n; i = j++)
      {
        var a0 = _points[i];
        var a1 = _points[j];
        a += a0.x * a1.y - a1.x * a0.y;
      }

      return (a * 0.5f);
    }

    private bool Snip(int u, int v, int w, int n, int[] V)
    {
      int p;
      var a = _points[V[u]];
      var b = _points[V[v]];
      var c = _points[V[w]];

      // Rejects corners whose AB x AC cross product is below Mathf.Epsilon. Such a corner is
      // reflex or collinear on a counter-clockwise chain.
      if (Mathf.Epsilon > (((b.x - a.x) * (c.y - a.y)) - ((b.y - a.y) * (c.x - a.x))))
        return false;

      // Also rejects the ear if any other remaining vertex lies inside ABC or on its edges.
      for (p = 0; p < n; p++)
      {
        if ((p == u) || (p == v) || (p == w))
          continue;
        var pval = _points[V[p]];
        if (inside_triangle(a, b, c, pval))
          return false;
      }

      return true;
    }

    private static bool inside_triangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
    {
      float ax = C.x - B.x; float ay = C.y - B.y;
      float bx = A.x - C.x; float by = A.y - C.y;
      float cx = B.x - A.x; float cy = B.y - A.y;
      float apx = P.x - A.x; float apy = P.y - A.y;
      float bpx = P.x - B.x; float bpy = P.y - B.y;
      float cpx = P.x - C.x; float cpy = P.y - C.y;

      float aCROSSbp = ax * bpy - ay * bpx;
      float cCROSSap = cx * apy - cy * apx;
      float bCROSScp = bx * cpy - by * cpx;

      // P counts as inside, edges included, when it is on the left of all three edges BC, CA and
      // AB. This holds only for a counter-clockwise ABC.
      return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
    }
  }
}
