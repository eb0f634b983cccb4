/*
 * Lays out a grid whose rows, or columns under the other policy, are each centred inside the
 * component's RectTransform, so a short final line sits in the middle rather than at the start.
 * CalcItemPos derives every rectangle from the pane's item count and the cell settings, and
 * Position and CalcItemVisible both use it. Content size covers full lines of size cells and has
 * no margins.
 */
using pure.utils.memory;
using pure.utils.debug;
using pure.utils.task;
using pure.utils.tween;

using UnityEngine;

namespace game.ui
{
    public abstract class GridLayoutCentral_Dll : GridLayoutCore
    {
        public enum VerticalPolicy
        {
            Fix,
            Center
        }

        public Vector2 itemInterval = Vector2.zero;
        public int size = 5;
        public GridPositionPolicy policy = GridPositionPolicy.RowFirst;
        public float tweenDuration = 0.5f;
        public float columnWidth;
        public float rowHeight;
        public VerticalPolicy verticalPolicy;
        RectTransform _rectTransoform;

        /// <summary>
        /// The cross extent always counts size cells, even with fewer items. Example: size 5, 7
        /// items, RowFirst: the width is 5 columns and 4 gaps, the height 2 rows and 1 gap.
        /// </summary>
        static void calc_content_size(GridLayoutCentral_Dll pane, int dataLen, ref Vector2 size)
        {
            if (pane.policy == GridPositionPolicy.RowFirst)
            {
                var rowCount = (int)Mathf.Ceil(dataLen / (float)pane.size);
                size.x = pane.size * pane.columnWidth + pane.itemInterval.x * (pane.size - 1);
                size.y = pane.rowHeight * rowCount + pane.itemInterval.y * (rowCount - 1);
            }
            else
            {
                var columnCount = (int)Mathf.Ceil(dataLen / (float)pane.size);
                size.x = pane.columnWidth * columnCount + pane.itemInterval.x * (columnCount - 1);
                size.y = pane.size * pane.rowHeight + pane.itemInterval.y * (pane.size - 1);
            }
        }

        static void calc_item_row_column(GridLayoutCentral_Dll pane, int index, out int col, out int row)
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

        [Space(10)]
        public bool useTween;
        public EaseType easeType;

        public override void Position(ISelectableItem item)
        {
            var rect = CalcItemPos(item.index);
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
            calc_content_size(this, pane.length, ref output);
        }

        public override bool CalcItemVisible(object data, int index, Rect renderRect, bool clipping)
        {
            if (index < 0)
                return false;
            if (!clipping)
                return true;

            var chk = CalcItemPos(index);
            chk.y = -chk.y;
            return renderRect.Overlaps(chk);
        }

        public override Rect CalcItemPos(int index)
        {
            // Reads the RectTransform cached in OnEnable and recomputes the content size on every
            // call for the Center policy.
            var editSize = _rectTransoform.rect;
            var rect = new Rect(0, 0, columnWidth, rowHeight);
            var contentSize = Vector2.zero;
            calc_content_size(this, pane.length, ref contentSize);
            // RowFirst: itemCount is the number of cells in this item's row, capped at size, and
            // lh is the left inset that centres that row. Example: 7 items, size 5, columnWidth
            // 100, itemInterval.x 10, width 600, index 6: row 1 holds 2 items, w is 210, lh is
            // 195, and x is 195 + 110 = 305.
            if (policy == GridPositionPolicy.RowFirst)
            {
                var row = index / size;
                var column = index % size;
                var itemCount = pane.length - row * size;
                if (itemCount > size) itemCount = size;

                var w = itemCount * columnWidth + (itemCount - 1) * itemInterval.x;
                var lh = (editSize.width - w) * 0.5f;
                rect.x = lh + column * (columnWidth + itemInterval.x);
                rect.y = -row * (rowHeight + itemInterval.y);

                // Center shifts every row by half the difference between the content height and
                // the rect height.
                if (verticalPolicy == VerticalPolicy.Center)
                    rect.y += (contentSize.y - editSize.height) * 0.5f;
            }
            else
            {
                // Column-first: here row is index / size and sets x, column is index % size and
                // sets y, and ty centres each column vertically; verticalPolicy is not applied.
                var column = index % size;
                var row = index / size;
                var itemCount = pane.length - row * size;
                if (itemCount > size) itemCount = size;

                var h = itemCount * rowHeight + (itemCount - 1) * itemInterval.y;
                var ty = (editSize.height - h) * 0.5f;
                rect.x = row * (columnWidth + itemInterval.x);
                rect.y = -ty - column * (rowHeight + itemInterval.y);
            }

            return rect;
        }
    }




}
