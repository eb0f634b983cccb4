/*
 * Lays items out in a single row or a single column, splitting the rect's width or height evenly
 * between the pane's items with itemInterval gaps. SetDirty recomputes the cell size from the pane
 * length and the RectTransform. Position then places each item by column and row and resizes it
 * along the split axis only. Content-size calculation is not supported, and every item counts as
 * visible.
 */
using game.ui;
using pure.ui;
using UnityEngine;
using UnityEngine.UI;

namespace dl.UI
{
    [ExecuteInEditMode]
    public class GridLayout_AverageExtra : GridLayoutCore
    {
        private int size = 1;
        public GridPositionPolicy policy = GridPositionPolicy.ColumnFirst;
        public Vector2 itemInterval = Vector2.zero; // 设置“列±行”宽度
        private Vector2 _cellSize = new Vector2(0, 0); // 单元格大小
        private RectTransform _rectTransform;

        /// <summary>
        /// ColumnFirst puts index i in column i of row 0; otherwise it goes in row i of column 0.
        /// </summary>
        private static void CalcItemRowColumn(GridLayout_AverageExtra layout, int index, out int col, out int row)
        {
            if (layout.policy == GridPositionPolicy.ColumnFirst)
            {
                col = index;
                row = 0;
            }
            else
            {
                col = 0;
                row = index;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _rectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Example: ColumnFirst, 3 items, width 320 and itemInterval.x 10 give cells (320 - 2*10) /
        /// 3 = 100 wide, and the full rect height. With an empty pane the division is by zero.
        /// </summary>
        private void calc_cell_size(ref Vector2 cellSize)
        {
            var rowOrCol = pane.length;
            int totalCol;
            int totalRow;
            if (policy == GridPositionPolicy.ColumnFirst)
            {
                totalCol = rowOrCol;
                totalRow = 1;
            }
            else
            {
                totalCol = 1;
                totalRow = rowOrCol;
            }

            var rectSize = _rectTransform.rect;
            cellSize = new Vector2(
                (rectSize.width - (totalCol - 1) * itemInterval.x) / totalCol,
                (rectSize.height - (totalRow - 1) * itemInterval.y) / totalRow);
        }

        public override void Position(ISelectableItem item)
        {
            if (pane == null)
                return;
            var col = item.column;
            var row = item.row;
            // Column 2 with 100-wide cells and a gap of 10 lands at x = 200 + 20 = 220; rows go
            // downward with negative y.
            var pos = new Vector2(
                col * _cellSize.x + (col > 0 ? col : 0) * itemInterval.x,
                -row * _cellSize.y - (row > 0 ? row : 0) * itemInterval.y);
            if (item is SelectableItemBase selectableItemBase)
            {
                var rectTransform = selectableItemBase.GetComponent<RectTransform>();
                // Only the split axis takes the computed size; the other axis keeps the item's
                // current size.
                if (policy == GridPositionPolicy.ColumnFirst)
                    _cellSize.y = rectTransform.sizeDelta.y;
                else
                    _cellSize.x = rectTransform.sizeDelta.x;
                rectTransform.sizeDelta = _cellSize;
            }

            item.MoveTo(pos);
        }

        public override void CalcColumnRow(ISelectableItem item, int index)
        {
            CalcItemRowColumn(this, index, out var col, out var row);
            item.row = row;
            item.column = col;
        }

        public override void CalcContentSize(Rect v, bool c, ref Vector2 output)
        {
            throw new System.Exception("Not Supported");
        }

        public override bool CalcItemVisible(object data, int index, Rect renderRect, bool clipping)
        {
            return true;
        }

        public override Rect CalcItemPos(int index)
        {
            CalcItemRowColumn(this, index, out var col, out var row);
            return new Rect(col * _cellSize.x + col * itemInterval.x,
                -row * _cellSize.y - row * itemInterval.y, _cellSize.x, _cellSize.y);
        }

        public override void SetDirty()
        {
            // Positioning reads _cellSize, so it is recomputed before the base refresh.
            calc_cell_size(ref _cellSize);
            base.SetDirty();
        }
    }
}
