/*
 * Stores a polygon as a vertex array and computes the union of two polygons by walking linked
 * outlines. Union first builds a singly linked Node chain for each polygon. intersect_point then
 * splices a paired node into both chains at each edge crossing and flags the crossing's
 * orientation in o. link_polyen walks from each unvisited crossing, switching chains at crossings
 * according to o and main, and emits one Polygen per closed walk. Union returns null when the
 * bounding boxes don't overlap or no crossing is found.
 */
using System.Collections.Generic;
using pure.utils.mathTools;
using UnityEngine;

namespace pure.utils.polygen
{
  [System.Serializable]
  public class Polygen
  {
    [SerializeField]
    public Vector3[] nodes;

    public Polygen(Vector3[] contours)
    {
      nodes = contours;
    }

    /// <summary>
    /// A vertex in a chain. next is null at the tail, which walkers treat as a wrap to the head.
    /// other links a crossing to its twin, i marks a crossing, o is its orientation, p means
    /// visited, and main means the node is on this polygon's chain.
    /// </summary>
    private class Node
    {
      internal Vector3 v;
      internal Node next, other;
      internal bool i;
      internal bool o;
      internal bool p;
      internal bool main;

      public Node(Vector3 pos, bool insert, bool isMain)
      {
        v = pos;
        i = insert;
        main = isMain;
      }
    }

    private class Line
    {
      internal Vector3 a;
      internal Vector3 b;
      /// <summary>
      /// Tests the segments in the XY plane. The 3D point is found by scaling this segment's
      /// direction by the ratio of 2D distances from a, so z is interpolated along this segment.
      /// </summary>
      internal bool intersect(Line other, out Vector3 p)
      {
        Vector2 r;
        var haveIt = LineMath2F.SegmentsIntersect(a.ToVec2(), b.ToVec2(), other.a.ToVec2(), other.b.ToVec2(), out r);
        if(haveIt)
        {
          p = a + (b - a) * ((r - a.ToVec2()).magnitude / (b - a).ToVec2().magnitude);
          return haveIt;
        }

        p = Vector3.zero;
        return haveIt;
      }
    }

    /// <summary>
    /// Bounding rectangle of the polygon's XY projection, collected through a pooled list.
    /// </summary>
    private static Rect get_rect(Polygen p)
    {
      using (pure.utils.memory.RecycleListVO<Vector2> res = new memory.RecycleListVO<Vector2>())
      {
        var r = res.list;
        for (int i = 0; i < p.nodes.Length; i++)
        {
          r.Add(p.nodes[i].ToVec2());
        }
        return (RectMath2F.CaculateBoundary(r));
      }
    }

    public IList<Polygen> Union(Polygen poly)
    {
      var thisRect = get_rect(this);
      var polyRect = get_rect(poly);
      // Polygens whose boxes don't overlap give null, not an empty list.
      if (!thisRect.Overlaps(polyRect))
        return (null);

      var cv0 = new List<Node>();
      // Chains are linked in array order. The last node's next stays null, and walkers wrap from
      // it to the list head.
      for (int i = 0; i < this.nodes.Length; i++)
      {
        var node = new Node(this.nodes[i], false, true);
        cv0.Add(node);
        if (i > 0)
          cv0[i - 1].next = node;
      }

      var cv1 = new List<Node>();
      for (int i = 0; i < poly.nodes.Length; i++)
      {
        Node node = new Node(poly.nodes[i], false, false);
        cv1.Add(node);
        if (i > 0)
          cv1[i - 1].next = node;
      }

      if(intersect_point(cv0, cv1) <= 0)
        return (null);

      return (link_polyen(cv0, cv1));
    }

    private static IList<Polygen> link_polyen(IList<Node> cv0, IList<Node> cv1)
    {
      List<Polygen> polys = new List<Polygen>();
      for(int i = 0; i < cv0.Count; i++)
      {
        Node node = cv0[i];
        // Each unvisited crossing on the main chain starts a new output outline.
        if(node.i && !node.p)
        {
          List<Vector3> nods = new List<Vector3>();
          Node temp = node;
          while(temp != null)
          {
            temp.p = true;
            // At a crossing both twins are marked visited. With o false the walk switches from the
            // main chain to the other one, and with o true it switches from the other chain back
            // to main.
            if(temp.i)
            {
              temp.other.p = true;
              if(!temp.o)
              {
                if(temp.main)
                  temp = temp.other;
              }
              else
              {
                if(!temp.main)
                  temp = temp.other;
              }
            }
            nods.Add(temp.v);
            // At a tail node the walk wraps to the head of whichever chain it is on.
            if(temp.next == null)
              temp = temp.main ? cv0[0] : cv1[0];
            else
              temp = temp.next;

            // The walk ends on returning to the first recorded position; Unity's Vector3 ==
            // compares within a small tolerance.
            if(temp.v == nods[0])
              break;
          }
          polys.Add(new Polygen(nods.ToArray()));
        }
      }
      return (polys);
    }

    /// <summary>
    /// Tests each main-chain edge, including those ending at inserted nodes, against every edge of
    /// the other chain. After a hit the loop stays on node0, whose edge now ends at the new
    /// crossing, so crossings on one original edge are found one at a time. Returns the number of
    /// crossings inserted.
    /// </summary>
    private static int intersect_point(IList<Node> cv0, IList<Node> cv1)
    {
      int count = 0;
      Node node0 = cv0[0];
      while(node0 != null)
      {
        var line0 = new Line{a = node0.v, b = (node0.next == null ? cv0[0].v : node0.next.v)};
        bool ok = false;
        for(Node node1 = cv1[0]; node1 != null; node1 = node1.next)
        {
          var line1 = new Line{a = node1.v, b = node1.next == null ? cv1[0].v : node1.next.v};
          Vector3 p;
          // A point that already exists as a vertex of cv0 is skipped, and this keeps a shortened
          // edge from finding the same crossing again.
          if(line0.intersect(line1, out p) && (get_vertexindex(cv0, p) == -1))
          {
            count++;
            var n0 = new Node(p, true, true);
            var n1 = new Node(p, true, false);
            cv0.Add(n0);
            cv1.Add(n1);
            n0.other = n1;
            n1.other = n0;
            n0.next = node0.next;
            node0.next = n0;
            n1.next = node1.next;
            node1.next = n1;
            // Both twins get o when VectorMath.Sign of (line1's end minus line0's start) against
            // line0's direction is positive.
            if(VectorMath.Sign((line1.b - line0.a).ToVec2(), (line0.b - line0.a).ToVec2()) > 0)
            {
              n0.o = true; n1.o = true;
            }
            ok = true;
            break;
          }
        }
        if(!ok)
          node0 = node0.next;
      }
      return (count);
    }

    /// <summary>
    /// Linear search using Vector3 ==; returns -1 when the point is absent.
    /// </summary>
    private static int get_vertexindex(IList<Node> list, Vector3 p)
    {
      for(int i = 0; i < list.Count; i++)
      {
        if(list[i].v == p)
          return (i);
      }
      return (-1);
    }
  }
}
