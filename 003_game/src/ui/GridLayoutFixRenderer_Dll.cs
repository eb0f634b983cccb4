/*
 * Leaves items where they already are and numbers them along a single row, reporting every item
 * visible and no content size.
 */
using pure.ui;
using System;
using pure.utils.memory;

using UnityEngine;

namespace game.ui
{
    public abstract class GridLayoutFixRenderer_Dll : GridLayoutCore
    {

        public override void Position(ISelectableItem item)
        {

        }

        public override void CalcColumnRow(ISelectableItem item, int index)
        {
            item.index = index;
            item.column = index;
            item.row = 0;
        }

        public override void CalcContentSize(Rect v, bool c, ref Vector2 output)
        {
        }

        public override bool CalcItemVisible(object data, int index, Rect renderRect, bool clipping)
        {
            return true;
        }

        public override Rect CalcItemPos(int index)
        {
            // A scrollable UIDataPane_Dll pane is refused with an exception; other panes get
            // Rect.zero.
            if (pane is UIDataPane_Dll)
            {
                throw new Exception("not support Scrollable UIDataPane");
            }
            return Rect.zero;
        }
    }
}
