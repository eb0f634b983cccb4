/*
 * Enum of image shapes: rect, round, rounded rect, surround and nine-grid.
 */
namespace pure.ui
{
    public enum ImageShape
    {
        Rect,
        Round,
        RoundRect,
        Surround,
        NineGrid
    }
}
