/*
 * A serializable, mutable point held as x, y, z fields, convertible to a Vector3 or to its xz
 * ground-plane Vector2, with Triangle naming three indices into an array of such vertices.
 */
using System;
using pure.utils.mathTools;
using UnityEngine;

namespace pure.utils.polygen
{
    [Serializable]
    public class Vertex : IVertex
    {
        public float x;
        public float y;
        public float z;

        public Vector3 ToVec()
        {
            return new Vector3(x, y, z);
        }

        public Vector2 ToVec2()
        {
            // Drops y and returns (x, z).
            return ToVec().ToVec2();
        }

        public void Set(float nx, float ny, float nz)
        {
            x = nx;
            y = ny;
            z = nz;
        }

        public void Set(Vector3 position)
        {
            Set(position.x, position.y, position.z);
        }
    }

    /// <summary>
    /// Three indices into a vertex list.
    /// </summary>
    [Serializable]
    public struct Triangle
    {
        public int a;
        public int b;
        public int c;
    }
}
