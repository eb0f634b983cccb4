/*
 * Relative direction choice used by scene-tree code. The zero default means no direction, and four
 * directions follow.
 */
namespace game
{
    namespace ai
    {
        namespace scenetree
        {
            public enum DirectionMode
            {
                None = 0, //无方向
                Forward,
                Back,
                Right,
                Left,
            }
        }
    }
}
