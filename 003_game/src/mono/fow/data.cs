/*
 * Holds two plain data types: a value struct of integer map coordinates, and a class pairing a
 * world position with a radius and a value derived from that radius at construction.
 */
using UnityEngine;
using pure.utils.mathTools;

namespace game.mono.fow {
    /// <summary>
    /// 装有地图坐标 让它当key比较好用
    /// </summary>
    public struct FowMapPos {
        public FowMapPos(int x, int y) {
            this.x = x;
            this.y = y;
        }

        public int x;
        public int y;
    }

    public class FowFieldData {
        public FowFieldData(Vector3 p, float r) {
            position = p;
            radius = r;
            // Computed only here, so assigning radius later leaves radiusSquare unchanged.
            radiusSquare = r.Sqr();

        }
        public float radiusSquare;
        public Vector3 position;
        public float radius;
    }
}
