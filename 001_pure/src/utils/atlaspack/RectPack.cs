/*
 * Packs rectangles into a fixed-size atlas by keeping a list of free rectangles that starts as the
 * whole area. For each image, get_freeindex picks a free rectangle that fits, the image is placed
 * at that rectangle's x,y corner, and make_freearea cuts every free rectangle overlapping the
 * padded image into remnant pieces using the strategy in method, dropping the overlapped ones.
 * Placed rectangles are kept in insertion order, and a running packed extent gives the used size.
 * Remove hands a rectangle back to the free list, growing it by merging with free neighbours that
 * share a full edge. Reset must precede reuse with new dimensions; Clear does the same with the
 * current ones.
 */
using System;
using System.Collections.Generic;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;

namespace pure.utils.atlaspack {
    public class RectPack : IRectPack, IDisposable {
        [NonSerialized]
        private int _width;

        [NonSerialized]
        private int _height;

        public int width {
            get { return _width; }
        }

        public int height {
            get { return _height; }
        }

        private int _padding = 0;

        /// <summary>
        /// Placed rectangles in insertion order; GetRect's id indexes this list and count is its
        /// length.
        /// </summary>
        private List<IntRect> _insertRect = new List<IntRect>();
        /// <summary>
        /// Free rectangles may overlap each other; order is not kept because removals swap in the
        /// last element.
        /// </summary>
        private List<IntRect> _freeArea = new List<IntRect>();
        /// <summary>
        /// Largest xMax and yMax of any placed rectangle, i.e. the used extent; Remove does not
        /// shrink them.
        /// </summary>
        private int _packedWidth;
        private int _packHeight;

        /// <summary>
        /// Starting best candidate for get_freeindex: x = width + 1 lies beyond any in-bounds free
        /// rectangle, so the first one that fits always beats it.
        /// </summary>
        private IntRect _outSideBound;

        public RectPack(int width, int height, int padding = 0) {
            Reset(width, height, padding);
        }

        public void Reset() {
            Reset(_width, _height, _padding);
        }

        public void Clear() {
            Reset(_width, _height, _padding);
        }

        public void Reset(int w, int h) {
            Reset(w, h, _padding);
        }

        public void Reset(int padding) {
            Reset(_width, _height, padding);
        }

        public void Reset(int w, int h, int padding) {
            _insertRect.Clear();
            _freeArea.Clear();
            _width = w;
            _height = h;
            _outSideBound = new IntRect(w + 1, h + 1, 0, 0);
            _packedWidth = 0;
            _packHeight = 0;
            _padding = padding;
            // The free list restarts as one rectangle covering the whole w by h atlas.
            _freeArea.Add(new IntRect(0, 0, w, h));
        }
        
        public bool Pack(TextureArea[] images) {
            return Pack(images, images.Length);
        }

        /// <summary>
        /// Pins the managed array so the pointer overload can write results straight back into it.
        /// </summary>
        public unsafe bool Pack(TextureArea[] images, int size) {
            fixed (TextureArea* ptr = images) {
                return Pack(ptr, size);
            }
        }

        /// <summary>
        /// Returns true when at least one unfinished image did not fit; those keep their status and
        /// position, while placed ones get x, y and Status.Done. Images already Done are skipped,
        /// so a second call only tries the leftovers.
        /// </summary>
        public unsafe bool Pack(TextureArea* images, int size) {
            using (var a = new RecycleListVO<IntRect>()) {
                var newFreeAreas = a.list;
                bool result = false;
                for (var index = 0; index < size; index++) {
                    if (images[index].status == TextureArea.Status.Done) {
                        continue;
                    }

                    // TextureArea is a struct (it is used through fixed), so this is a copy and
                    // must be written back at the end.
                    var it = images[index];
                    int width = it.width;
                    int height = it.height;
                    int freeidx = get_freeindex(width, height);
                    if (freeidx >= 0) {
                        var freeArea = _freeArea[freeidx];
                        IntRect addTarget = new IntRect(freeArea.x, freeArea.y, width, height);
                        // The image itself is placed unpadded; padding only enlarges the cut made
                        // around it.
                        make_freearea(addTarget, newFreeAreas);
                        _freeArea.AddRange(newFreeAreas);
                        newFreeAreas.Clear();
                        if (addTarget.xMax > _packedWidth) {
                            _packedWidth = addTarget.xMax;
                        }

                        if (addTarget.yMax > _packHeight) {
                            _packHeight = addTarget.yMax;
                        }

                        _insertRect.Add(addTarget);
                        it.x = addTarget.x;
                        it.y = addTarget.y;
                        it.status = TextureArea.Status.Done;
                        images[index] = it;
                    }
                    else {
                        result = true;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// The cast converts IntRect to Rect explicitly; ids shift after Remove because entries are
        /// taken out of the list.
        /// </summary>
        public Rect GetRect(int id) {
            return (Rect) _insertRect[id];
        }

        /// <summary>
        /// Unlike the pointer overload, Done entries are not skipped here and the result is the
        /// number placed, not a did-not-fit flag.
        /// </summary>
        public int Pack(IList<TextureArea> images) {
            using (var a = new RecycleListVO<IntRect>()) {
                var newFreeAreas = a.list;
                int result = 0;
                for (var index = 0; index < images.Count; index++) {
                    var it = images[index];
                    int width = it.width;
                    int height = it.height;
                    int freeidx = get_freeindex(width, height);
                    if (freeidx >= 0) {
                        var freeArea = _freeArea[freeidx];
                        IntRect addTarget = new IntRect(freeArea.x, freeArea.y, width, height);
                        make_freearea(addTarget, newFreeAreas);
                        _freeArea.AddRange(newFreeAreas);
                        newFreeAreas.Clear();
                        if (addTarget.xMax > _packedWidth) {
                            _packedWidth = addTarget.xMax;
                        }

                        if (addTarget.yMax > _packHeight) {
                            _packHeight = addTarget.yMax;
                        }

                        _insertRect.Add(addTarget);
                        it.x = addTarget.x;
                        it.y = addTarget.y;
                        it.status = TextureArea.Status.Done;
                        images[index] = it;
                        result++;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Both margin and dvder are the target grown by padding on its xMax and yMax sides only.
        /// Walking backwards keeps the swap-removal from skipping anything: the element moved into
        /// index comes from the end, which has already been visited. New pieces collect in result
        /// and are filtered before the caller appends them.
        /// </summary>
        private void make_freearea(IntRect target, IList<IntRect> result) {
            IntRect margin = target;
            margin.width += _padding;
            margin.height += _padding;
            IntRect dvder = target;
            dvder.width += _padding;
            dvder.height += _padding;
            for (int index = _freeArea.Count - 1; index >= 0; index--) {
                var free = _freeArea[index];
                if (free.Overlaps(margin)) {
                    switch (method) {
                        case RectPackMethod.Pack:
                            gen_divide_auto(dvder, free, result);
                            break;
                        case RectPackMethod.XFisrt:
                            gen_divide_xfirst(dvder, free, result);
                            break;
                        case RectPackMethod.YFirst:
                            gen_divide_yfirst(dvder, free, result);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    move_top_to_feed(_freeArea, index);
                }
            }


            filter_self_subarea(result);
        }

        /// <summary>
        /// Cuts up to four overlapping maximal strips around the divider: full-height strips on its
        /// xMax and x sides and full-width strips on its yMax and y sides. E.g. area (0,0,100,100)
        /// with divider (0,0,30,20) gives (30,0,70,100) and (0,20,100,80).
        /// </summary>
        private static void gen_divide_auto(IntRect divider, IntRect area, ICollection<IntRect> result) {
            int pieceCount = 0;
            int delta_x = area.xMax - divider.xMax;
            if (delta_x > 0) {
                IntRect dt = new IntRect(divider.xMax, area.y, delta_x, area.height);
                result.Add(dt);
                pieceCount++;
            }

            delta_x = divider.x - area.x;
            if (delta_x > 0) {
                IntRect dt = new IntRect(area.x, area.y, delta_x, area.height);
                result.Add(dt);
                pieceCount++;
            }

            int delta_y = area.yMax - divider.yMax; //底部存在空间
            if (delta_y > 0) {
                var dt = new IntRect(area.x, divider.yMax, area.width, delta_y);
                result.Add(dt);
                pieceCount++;
            }

            delta_y = divider.y - area.y;
            if (delta_y > 0) {
                var dt = new IntRect(area.x, area.y, area.width, delta_y);
                result.Add(dt);
                pieceCount++;
            }

            // With no strip cut, the area is kept only if the divider is narrower or shorter than
            // it.
            if (pieceCount == 0) {
                if (divider.width < area.width || divider.height < area.height) {
                    result.Add(area);
                }
            }
        }

        /// <summary>
        /// Guillotine split with no overlap: a full-height strip past xMax and a strip of the
        /// divider's width past yMax; nothing is kept on the x or y side before the divider. With
        /// the example above: (30,0,70,100) and (0,20,30,80).
        /// </summary>
        private static void gen_divide_xfirst(IntRect divider, IntRect area, ICollection<IntRect> result) {
            int delta_x = area.xMax - divider.xMax;
            int pieceCount = 0; //切割出来的区域的个数
            if (delta_x > 0) {
                IntRect dt = new IntRect(divider.xMax, area.y, delta_x, area.height);
                result.Add(dt);
                pieceCount++;
            }

            int delta_y = area.yMax - divider.yMax;
            if (delta_y > 0) {
                var dt = new IntRect(area.x, divider.yMax, divider.width, delta_y);
                result.Add(dt);
                pieceCount++;
            }

            if (pieceCount == 0) {
                if (divider.width < area.width || divider.height < area.height) {
                    result.Add(area);
                }
            }
        }

        /// <summary>
        /// Same shape as gen_divide_xfirst with the roles swapped: the piece past xMax spans only
        /// the divider's height, starting at divider.y, and the piece past yMax spans the full area
        /// width. Example: (30,0,70,20) and (0,20,100,80).
        /// </summary>
        private static void gen_divide_yfirst(IntRect divider, IntRect area, ICollection<IntRect> result) {
            int pieceCount = 0; //切割出来的区域的个数
            int delta_x = area.xMax - divider.xMax;
            if (delta_x > 0) {
                IntRect dt = new IntRect(divider.xMax, divider.y, delta_x, divider.height);
                result.Add(dt);
                pieceCount++;
            }

            int delta_y = area.yMax - divider.yMax;
            if (delta_y > 0) {
                var dt = new IntRect(area.x, divider.yMax, area.width, delta_y);
                result.Add(dt);
                pieceCount++;
            }

            if (pieceCount == 0) {
                if (divider.width < area.width || divider.height < area.height) {
                    result.Add(area);
                }
            }
        }

        /// <summary>
        /// Removes pieces contained in another piece of the same batch; pieces already in _freeArea
        /// are not compared. Of two identical pieces the later index is removed first, after which
        /// the remaining copy no longer matches and survives.
        /// </summary>
        private static void filter_self_subarea(IList<IntRect> areas) {
            if (areas.Count == 0) {
                return;
            }

            for (int from = areas.Count - 1; from >= 0; from--) {
                var rect = areas[from];
                for (int to = areas.Count - 1; to >= 0; to--) {
                    if (from == to) continue;
                    if (areas[to].Contains(rect)) {
                        move_top_to_feed(areas, from);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the fitting free rectangle with the smallest x, the earliest
        /// winning ties, or -1 when none fits.
        /// </summary>
        private int get_freeindex(int w, int h) {
            var best = _outSideBound;
            int bestIndex = -1;
            int rw = w + _padding, rh = h + _padding;
            int count = _freeArea.Count;
            for (int loop = 0; loop < count; loop++) {
                var freeArea = _freeArea[loop];
                // Padding is reserved only for free rectangles that start inside the packed
                // extent; those starting at or beyond it on both axes are tested against the bare
                // size.
                if (freeArea.x < _packedWidth || freeArea.y < _packHeight) {
                    if (freeArea.x < best.x && rw <= freeArea.width && rh <= freeArea.height) {
                        bestIndex = loop;
                        // Stops early on an exact fit along the narrower side that stays within
                        // the atlas. E.g. w = h = 10, padding = 2 and free (0,0,12,40) inside the
                        // packed extent with xMax 12 <= _width: rw 12 equals a width no larger
                        // than the height, so that index is returned at once.
                        if (rw == freeArea.width && freeArea.width <= freeArea.height &&
                            (!(freeArea.xMax > _width))
                            || rh == freeArea.height && freeArea.height <= freeArea.width &&
                            (!(freeArea.yMax > _height))
                        ) {
                            break;
                        }

                        best = freeArea;
                    }
                }
                else {
                    if (freeArea.x < best.x && w <= freeArea.width && h <= freeArea.height) {
                        bestIndex = loop;
                        if (w == freeArea.width && freeArea.width <= freeArea.height && (!(freeArea.xMax > _width))
                            || h == freeArea.height && freeArea.height <= freeArea.width &&
                            (!(freeArea.yMax > _height))
                        ) {
                            break;
                        }

                        best = freeArea;
                    }
                }
            }

            return bestIndex;
        }

        // 移动目标到队列的最后面，如果目标id不在队列后面，将队列尾巴的移动到目标位置
        private static void move_top_to_feed<T>(IList<T> list, int at) {
            // E.g. [A,B,C,D] with at = 1 becomes [A,D,C]; with at as the last index the tail is
            // just dropped, and an empty list is left alone.
            if (list.Count == 0) {
                return;
            }

            int last = list.Count - 1;
            T target = list[last];
            list.RemoveAt(last);
            if (at < list.Count) {
                list[at] = target;
            }
        }

        /// <summary>
        /// Frees rect again: the first equal placed entry is dropped, if there is one, then the
        /// freed area is merged with neighbours and added to the free list. Returns true when at
        /// least one merge happened.
        /// </summary>
        public bool Remove(IntRect rect, out IntRect mergeRect) {
            for (int i = 0; i < _insertRect.Count; i++) {
                if (rect == _insertRect[i]) {
                    _insertRect.RemoveAt(i);
                    break;
                }
            }

            // The freed area regains its padding but is clamped to the atlas: width 1024, x 1000,
            // w 30, padding 2 gives min(32, 24) = 24.
            mergeRect = new IntRect(rect.x, rect.y, Math.Min(rect.width + _padding, _width - rect.x),
                Math.Min(rect.height + _padding, _height - rect.y));
            bool result = false;
            for (int index = 0;; index++) {
                if (!merge_recrusive(mergeRect, out mergeRect)) {
                    break;
                }

                result = true;
                // Caps the loop at about a thousand merges.
                if (index > 1000) {
                    break;
                }
            }

            _freeArea.Add(mergeRect);

            return result;
        }

        public bool GetPackedSize(out int w, out int h) {
            w = _packedWidth;
            h = _packHeight;
            return true;
        }

        public bool GetPowerPackSize(out int w, out int h) {
            w = _packedWidth.GetNextPow();
            h = _packHeight.GetNextPow();
            return true;
        }

        /// <summary>
        /// Finds the first free rectangle sharing a full edge with target (same span on the shared
        /// side), removes it and returns the union, so each call merges at most one neighbour; in
        /// Pack mode it never merges. E.g. target (0,0,10,20) and free (10,0,5,20) give
        /// (0,0,15,20).
        /// </summary>
        private bool merge_recrusive(IntRect target, out IntRect merginRect) {
            merginRect = target;
            if (method == RectPackMethod.Pack) {
                return false;
            }

            for (int i = 0; i < _freeArea.Count; i++) {
                var dst = _freeArea[i];
                bool merged = false;
                if (target.xMax == dst.x && target.y == dst.y && target.height == dst.height) {
                    //merged with dst 
                    merginRect = new IntRect(target.x, target.y, target.width + dst.width, target.height);
                    merged = true;
                }
                else if (target.x == dst.x && target.yMax == dst.y && target.width == dst.width) {
                    //dst = with target
                    merginRect = new IntRect(target.x, target.y, target.width, target.height + dst.height);
                    merged = true;
                }
                else if (target.x == dst.xMax && target.y == dst.y && target.height == dst.height) {
                    //target = with dst
                    merginRect = new IntRect(dst.x, dst.y, dst.width + target.width, dst.height);
                    merged = true;
                }
                else if (target.x == dst.x && target.y == dst.yMax && target.width == dst.width) {
                    // target with dst
                    merginRect = new IntRect(dst.x, dst.y, target.width, target.height + dst.height);
                    merged = true;
                }

                if (merged) {
                    _freeArea.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Orders the first size entries before packing; Area puts the largest first.
        /// </summary>
        public static void Sort(TextureArea[] images, int size, RectPackMethod method) {
            if (method != RectPackMethod.Area) return;
            // Array.Sort is unstable, so entries of equal area can change relative order; other
            // methods leave the array untouched.
            Array.Sort(images, 0, size, Comparer<TextureArea>.Create((a, b) => (b.width * b.height).CompareTo(a.width * a.height)));
        }

        public void Dispose() {
        }

        public int powerWidth {
            get { return _packedWidth.GetNextPow(); }
        }

        public int powerHeight {
            get { return _packHeight.GetNextPow(); }
        }

        public int count {
            get { return _insertRect.Count; }
        }

        /// <summary>
        /// Selects the cut strategy in make_freearea and turns off merging in Remove when set to
        /// Pack.
        /// </summary>
        public RectPackMethod method { get; set; }
    }
}
