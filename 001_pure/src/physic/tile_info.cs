/*
 * Plain data record holding a tile's col, row, size and dcost values.
 */
namespace pure.physic
{
    public struct tile_info
    {
        public int   col;
        public int   row;
        public float size;
        public float dcost;
    }
}
