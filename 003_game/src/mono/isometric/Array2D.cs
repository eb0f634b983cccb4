using System.Collections;
using System.Collections.Generic;

namespace game.mono.isometric {
/// <summary>
/// Fixed row by col grid stored row-major; enumerates every cell in that order.
/// </summary>
public class Array2D<T> : IEnumerable<T> {
    private readonly T[] _items;

    public Array2D(int row, int col) {
        this.row = row;
        this.col = col;
        _items = new T[row * col];
    }

    public int row { get; }
    public int col { get; }

    public T Get(int r, int c) => _items[r * col + c];
    public void Set(int r, int c, T value) => _items[r * col + c] = value;

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>) _items).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
}
}
