/*
 * Mask contract that fills caller-owned lists with vertices and triangle indices and exposes its
 * transform.
 */
using System.Collections.Generic;
using UnityEngine;

namespace pure.ui
{
    public interface IMeshMask
    {
        void GetVertics(List<Vector3> to);
        void GetTriangles(List<int> to);

        Transform transform { get; }
    }
}
