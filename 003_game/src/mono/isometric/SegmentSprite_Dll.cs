/*
 * Holds serialized data for a segmented sprite: an asset name, a list of texture names,
 * transparency flags, pixel sizes and a segment vector.
 */
using UnityEngine;
using pure;

namespace game.mono.isometric
{
    public abstract class SegmentSprite_Dll : ScriptableObject
    {
        public string asset;
        public Vector2 segment = Vector2.one;
        [SerializeField] public bool[] fullTransparent = new bool[0];
        public string[] textures = new string[0];

        public int width;
        public int height;
        public int segW = 512;
        public int segH = 512;

        /// <summary>
        /// Truncates to int, so a segment of (2.9, 3) gives segX 2 and segY 3.
        /// </summary>
        public int segX => (int) segment.x;
        public int segY => (int) segment.y;
    }
}
