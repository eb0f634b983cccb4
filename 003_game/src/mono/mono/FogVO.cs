using UnityEngine;

namespace game.mono.mono
{
    /// <summary>
    /// One fog probe's values: full effect inside distance.x, none beyond distance.y.
    /// </summary>
    public struct FogVO
    {
        public Vector3 position;
        public Vector2 distance;
        public Vector2 fog;
        public Color color;
    }
}
