/*
 * Spreads items evenly across the component's own RectTransform: in each row or column the gaps
 * stretch so the first cell starts at the edge and the last one ends at the opposite edge.
 * CalcColumnRow stores row and column on the item, and Position then picks row-first or
 * column-first math from policy. Content size and item rectangle queries are not supported and
 * throw.
 */
using pure.utils.debug;
using pure.utils.task;
using System;
using UnityEngine;

namespace game.ui
{
    public abstract class GridLayoutAverage_Dll : GridLayoutCore
    {
        public int size = 5;
        public GridPositionPolicy policy = GridPositionPolicy.RowFirst;

        public float columnWidth;

        public float rowHeight;

        RectTransform _rectTransoform;

        private static void CalcItemRowColumn(GridLayoutAverage_Dll pane, int index, out int col, out int row)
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

        protected override void OnEnable()
        {
            base.OnEnable();
            _rectTransoform = GetComponent<RectTransform>();
        }


        public override void Position(ISelectableItem item)
        {
            // Uses the math that matches the policy, and reads item.row and item.column, so
            // CalcColumnRow must run first.
            if (policy == GridPositionPolicy.RowFirst)
                CalcRowFirst(item);
            else
                CalcColumnFirst(item);
        }

        /// <summary>
        /// Same as CalcRowFirst with rows and columns swapped: last counts the items in the final
        /// column, and rows above last span one more column.
        /// </summary>
        private void CalcColumnFirst(ISelectableItem item)
        {
            var last = pane.length % size;
            if (last == 0) last = size;
            var lastColumn = Mathf.CeilToInt(pane.length / (float)size);
            var itemColumns = item.row < last ? lastColumn : lastColumn - 1;
            var itemRows = item.column == (lastColumn - 1) ? last : size;

            var rect = _rectTransoform.rect;
            var padding = new Vector2(itemColumns <= 1 ? 0 : (rect.width - itemColumns * columnWidth) / (itemColumns - 1), itemRows <= 1 ? 0 : (rect.height - itemRows * rowHeight) / (itemRows - 1));

            var position = new Vector2(item.column * (columnWidth + padding.x), -item.row * (rowHeight + padding.y));
            item.MoveTo(position);
        }

        /// <summary>
        /// last is the item count of the final row (a full size when length divides evenly), and
        /// lastRow is the row count; columns left of last hold one more row. Example: width 500,
        /// columnWidth 80 and a full row of 5 give padding (500 - 400) / 4 = 25, so column 2 sits
        /// at x 210. A lone cell gets no padding.
        /// </summary>
        void CalcRowFirst(ISelectableItem item)
        {
            var last = pane.length % size;
            if (last == 0) last = size;
            var lastRow = Mathf.CeilToInt(pane.length / (float)size);
            var itemRows = item.column < last ? lastRow : lastRow - 1;
            var itemColumns = item.row == (lastRow - 1) ? last : size;

            var rect = _rectTransoform.rect;
            var padding = new Vector2(itemColumns <= 1 ? 0 : (rect.width - itemColumns * columnWidth) / (itemColumns - 1), itemRows <= 1 ? 0 : (rect.height - itemRows * rowHeight) / (itemRows - 1));


            var position = new Vector2(item.column * (columnWidth + padding.x), -item.row * (rowHeight + padding.y));
            item.MoveTo(position);
        }


        #region Scrollable
        public override void CalcColumnRow(ISelectableItem item, int index)
        {
            int col, row;
            CalcItemRowColumn(this, index, out col, out row);
            item.row = row;
            item.column = col;
        }

        /// <summary>
        /// Always throws, so a pane using this layout must not ask it for a content size, nor for
        /// an item rectangle below.
        /// </summary>
        public override void CalcContentSize(Rect v, bool c, ref Vector2 output)
        {
            throw new Exception("Not Supported");
        }

        /// <summary>
        /// Every item counts as visible, so clipping never hides one.
        /// </summary>
        public override bool CalcItemVisible(object data, int index, Rect renderRect, bool clipping)
        {
            return true;
        }

        public override Rect CalcItemPos(int index)
        {
            throw new Exception("Not Supported");
        }
        #endregion
    }
}
