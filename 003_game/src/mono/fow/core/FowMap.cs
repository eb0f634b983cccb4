/*
 * Holds two row-major bool grids indexed y * width + x, one for blocking cells and one for hidden
 * cells; the accessors check bounds, so callers may pass cells off the grid.
 */
namespace game.mono.fow.core
{
    public class FowMapData
    {
        public bool isPregeneration;
    }

    /// <summary>
    /// A grid of fog cells: which cells block sight and which are hidden after a calculation.
    /// </summary>
    public class FowMap
    {
        public readonly FowMapData mapData = new FowMapData();
        public readonly int width;
        public readonly int height;
        /// <summary>
        /// Cells per world unit, used to turn world positions into cell indices: deltaX 0.5 gives
        /// 2.
        /// </summary>
        public readonly float invDeltaX;
        private readonly bool[] _obstacles;
        private readonly bool[] _invisible;

        public FowMap(int width, int height, float deltaX)
        {
            this.width = width;
            this.height = height;
            invDeltaX = 1f / deltaX;
            _obstacles = new bool[width * height];
            _invisible = new bool[width * height];
        }

        private bool inside(int x, int y) => x >= 0 && y >= 0 && x < width && y < height;

        public bool IsObstacle(int x, int y) => inside(x, y) && _obstacles[y * width + x];

        /// <summary>
        /// Cells off the grid count as hidden, while IsObstacle gives false for them.
        /// </summary>
        public bool IsInvisible(int x, int y) => !inside(x, y) || _invisible[y * width + x];

        public void SetInvisible(int x, int y, bool value)
        {
            if (inside(x, y)) _invisible[y * width + x] = value;
        }
    }
}
