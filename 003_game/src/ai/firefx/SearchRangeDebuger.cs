// ************************************************
// filename:	SearchRangeDebuger.cs
// create_time:	09/02/2020
// describe:
// 
// 
// ************************************************

using UnityEngine;
using game.mono.range;

namespace game.ai.firefx
{
    /// <summary>
    /// Plain data holder for a sight shape, its center, facing and draw color; it has no behavior.
    /// </summary>
    public class SearchRangeDebuger
    {
        public SightData sight;
        public Vector3 center;
        public float orient;
        public Color color;
    }
}
