/*
 * Computes one Rect per pane item from each item's preferred size and its row or column number,
 * offset by the layout margin, and returns them in item order.
 */
using pure.ui;
using UnityEngine;

namespace game.ui
{
	public static class GridUtility
	{
		public static Rect[] Nest(GridLayoutAlign_Dll layout, IDataPane pane)
		{
			int len = pane.length;
			Rect[] rects = new Rect[len];
			var posKind = layout.policy;
			var interval = layout.itemInterval;
			var offset = (Vector2)layout.margin;
			// RowFirst: x advances by width plus interval.x. When an item's row differs from the
			// previous one, x resets and y grows by the tallest item of the finished row plus
			// interval.y; heights 20 and 30 in row 0 with interval.y 5 start row 1 at y 35.
			if (posKind == GridPositionPolicy.RowFirst)
			{
				float px = 0;
				float py = 0;
				int ri = 0;
				float rh = 0;
				for (int i = 0; i < len; i++)
				{
					ISelectableItem item = pane.GetItemAt(i);
					Vector2 size = item.GetPreferSize();
					// A width of zero or less falls back to the layout's columnWidth.
					if (size.x <= 0)
					{
						size.x = layout.columnWidth;
					}
					if (item.row != ri)
					{
						//new line
						px = 0;
						py += rh + interval.y;
						rh = 0;
					}
					rects[i] = new Rect(px + offset.x, py + offset.y, size.x, size.y);
					px += size.x + interval.x;
					if (rh < size.y)
					{
						rh = size.y;
					}
					ri = item.row;
				}
			}
			else
			{
				float px = 0;
				float py = 0;
				int ci = 0;
				float cw = 0;
				for (int i = 0, j = len; i < j; i++)
				{
					ISelectableItem item = pane.GetItemAt(i);
					Vector2 size = item.GetPreferSize();
					if (size.y <= 0)
					{
						size.y = layout.rowHeight;
					}
					if (item.column != ci)
					{
						//new column
						px += cw + interval.x;
						py = 0;
						cw = 0;
					}
					rects[i] = new Rect(px + offset.x, py + offset.y, size.x, size.y);
					py += size.y + interval.y;
					if (cw < size.x)
					{
						cw = size.x;
					}
					ci = item.column;
				}
			}
			return rects;
		}

	}
}
