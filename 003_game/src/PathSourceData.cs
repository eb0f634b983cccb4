/*
 * Start and end points of a path, held as two world-space vectors.
 */
using UnityEngine;

namespace game .ai.machine.vo
{
    public struct PathSourceData
    {
        public Vector3 start; //起始点
        public Vector3 destiny; //终点
    }
}
