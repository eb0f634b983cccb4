using UnityEngine;

namespace game.mono.isometric {
/// <summary>
/// Half-open block of grid cells: columns x..xMax-1, rows y..yMax-1.
/// </summary>
public struct IntRange {
    public int x, y, xMax, yMax;

    public int width() => xMax - x;
    public int height() => yMax - y;

    /// <summary>
    /// Cells of size width by height, starting at origin (x and z), that area (x on x, y on z)
    /// covers.
    /// </summary>
    public IntRange Calculator(Rect area, Vector3 origin, float width, float height) {
        x = Mathf.FloorToInt((area.x - origin.x) / width);
        y = Mathf.FloorToInt((area.y - origin.z) / height);
        xMax = Mathf.CeilToInt((area.xMax - origin.x) / width);
        yMax = Mathf.CeilToInt((area.yMax - origin.z) / height);
        return this;
    }

    public IntRange Expend(int n) {
        return new IntRange {x = x - n, y = y - n, xMax = xMax + n, yMax = yMax + n};
    }

    public IntRange Limite(int col, int row) {
        return new IntRange {x = Mathf.Max(x, 0), y = Mathf.Max(y, 0), xMax = Mathf.Min(xMax, col), yMax = Mathf.Min(yMax, row)};
    }

    public bool InRange(int row, int col) => col >= x && col < xMax && row >= y && row < yMax;

    public static bool operator ==(IntRange a, IntRange b) => a.x == b.x && a.y == b.y && a.xMax == b.xMax && a.yMax == b.yMax;
    public static bool operator !=(IntRange a, IntRange b) => !(a == b);
    public override bool Equals(object obj) => obj is IntRange r && r == this;
    public override int GetHashCode() => ((x * 31 + y) * 31 + xMax) * 31 + yMax;
}
}
