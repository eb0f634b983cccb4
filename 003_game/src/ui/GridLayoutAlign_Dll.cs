/*
 * Places grid items in fixed-size cells with margins, spacing and a growth direction on each axis.
 * When nested is set, it places them at rectangles from GridUtility.Nest instead. Position and
 * CalcItemVisible both go through CalcItemPos, so they agree on where an item sits. Nested
 * rectangles and their bounds are built lazily by update_nest and cached until SetDirty marks them
 * stale.
 */
using pure.utils.memory;
using pure.utils.debug;
using pure.utils.task;
using pure.utils.tween;

using UnityEngine;

namespace game.ui
{
    public abstract class GridLayoutAlign_Dll : GridLayoutCore
    {
        public enum DirectionV
        {
            TopToBottom,
            ButtomToTop
        }

        public enum DirectionH
        {
            LeftToRight,
            RightToLeft
        }
        public Vector4 margin = Vector4.zero;
        public Vector2 itemInterval = Vector2.zero;
        public int size = 5;
        public GridPositionPolicy policy = GridPositionPolicy.RowFirst;
        public DirectionH directionH;
        public DirectionV directionV;
        public float tweenDuration = 0.5f;


        bool _isNestDirty = true;
        Rect _nestContentSize = Rect.zero;
        public float columnWidth;
        public float rowHeight;
        public bool nested = false;
        public bool useTween;
        public EaseType easeType;

        /// <summary>
        /// Returns one coordinate of a cell: axis 0 is x and axis 1 is y. The slot is index % size
        /// when the policy's integer value differs from the axis, else index / size. LeftToRight
        /// and ButtomToTop step in the positive direction; the other directions negate both step
        /// and margin. Example: columnWidth 100, itemInterval.x 10, margin.x 5 and slot 2 give 225,
        /// or -225 right to left.
        /// </summary>
        float get_position(int axis, int index)
        {

            int order = ((int)policy != axis) ? index % size : index / size;
            var item = axis == 0 ? columnWidth : rowHeight;
            return directionH == DirectionH.LeftToRight && axis == 0 || directionV == DirectionV.ButtomToTop && axis == 1 ? order * (item + itemInterval[axis]) + margin[axis] : -order * (item + itemInterval[axis]) - margin[axis];
        }

        Rect calc_item_position(int index)
        {
            var rect = new Rect();
            rect.x = get_position(0, index);
            rect.y = get_position(1, index);
            rect.width = columnWidth;
            rect.height = rowHeight;
            return rect;
        }

        /// <summary>
        /// The line count is ceil(dataLen / size). Once there is more than one line, the cross axis
        /// spans all size cells; otherwise it spans only dataLen cells. Example, RowFirst, size 5,
        /// 12 items: the width is 5 columns and 4 gaps, the height 3 rows and 2 gaps, plus the
        /// margins on both sides. With 0 items, each axis gets the margins minus one interval.
        /// </summary>
        static void calc_content_size(GridLayoutAlign_Dll pane, int dataLen, ref Vector2 size)
        {
            if (pane.policy == GridPositionPolicy.RowFirst)
            {
                var rowCount = (int)Mathf.Ceil(dataLen / (float)pane.size);
                var rows = rowCount > 1 ? pane.size : dataLen;
                size.x = rows * pane.columnWidth + pane.itemInterval.x * (rows - 1);
                size.y = pane.rowHeight * rowCount + pane.itemInterval.y * (rowCount - 1);
            }
            else
            {
                var columnCount = (int)Mathf.Ceil(dataLen / (float)pane.size);
                var columns = columnCount > 1 ? pane.size : dataLen;
                size.x = pane.columnWidth * columnCount + pane.itemInterval.x * (columnCount - 1);
                size.y = columns * pane.rowHeight + pane.itemInterval.y * (columns - 1);
            }

            size.x += pane.margin.x + pane.margin.z;
            size.y += pane.margin.y + pane.margin.w;
        }

        /// <summary>
        /// Example with size 5 and index 7: column 2, row 1 under RowFirst, and column 1, row 2
        /// otherwise.
        /// </summary>
        static void calc_item_row_column(GridLayoutAlign_Dll pane, int index, out int col, out int row)
        {
            if (pane.policy == GridPositionPolicy.RowFirst)
            {
                col = index % pane.size;
                row = index / pane.size;
            }
            else
            {
                col = index / pane.size;
                row = index % pane.size;
            }

        }

        public override void Position(ISelectableItem item)
        {
            var rect = CalcItemPos(item.index);
            // Tween settings are copied only when the item's flag differs from the layout's, so
            // changing easeType or tweenDuration alone does not reach items whose flag already
            // matches.
            if (item.useTween != useTween)
            {
                item.useTween = useTween;
                item.easeType = easeType;
                item.tweenDuration = tweenDuration;
            }
            item.MoveTo(rect.position);
        }

        public override void CalcColumnRow(ISelectableItem item, int index)
        {
            int column, row;
            calc_item_row_column(this, index, out column, out row);
            item.row = row;
            item.column = column;
        }


        public override void CalcContentSize(Rect v, bool c, ref Vector2 output)
        {
            if (!nested)
            {
                calc_content_size(this, pane.length, ref output);
            }
            else
            {
                update_nest();
                output = _nestContentSize.size;
            }
        }

        public override bool CalcItemVisible(object data, int index, Rect renderRect, bool clipping)
        {
            if (index < 0)
                return false;
            if (!clipping)
                return true;

            var chk = CalcItemPos(index);
            // The y sign is flipped before the overlap test, matching the negated y that
            // update_nest stores and that TopToBottom produces.
            chk.y = -chk.y;
            return renderRect.Overlaps(chk);
        }

        private Rect[] _nestPositions;

        public override Rect CalcItemPos(int index)
        {
            if (nested == false)
            {
                return calc_item_position(index);
            }
            update_nest();
            if (index >= 0 && index < _nestPositions.Length)
            {
                return _nestPositions[index];
            }
            return Rect.zero;
        }

        /// <summary>
        /// Rebuilds only while dirty. Bounds start at 10 by 10 from the origin and grow to the
        /// largest xMax and yMax. Each rectangle's y is negated after it is measured, so the bounds
        /// use unflipped values while the stored positions are flipped.
        /// </summary>
        void update_nest()
        {
            if (_isNestDirty == false)
                return;
            _isNestDirty = false;

            _nestPositions = GridUtility.Nest(this, pane);

            _nestContentSize.Set(0f, 0f, 10f, 10f);

            for (var i = 0; i < _nestPositions.Length; ++i)
            {
                _nestContentSize.xMax = Mathf.Max(_nestPositions[i].xMax, _nestContentSize.xMax);
                _nestContentSize.yMax = Mathf.Max(_nestPositions[i].yMax, _nestContentSize.yMax);
                _nestPositions[i].y = -_nestPositions[i].y;
            }
        }

        /// <summary>
        /// Marks the cache stale before the base notifies listeners, so a listener that lays items
        /// out again reads fresh nested positions.
        /// </summary>
        public override void SetDirty()
        {
            _isNestDirty = true;
            base.SetDirty();
        }
    }
}
