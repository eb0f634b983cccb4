/*
 * Default factory with no script. It takes the pane's selected skin and wraps it directly for
 * fixed-render panes. For other panes it puts the skin in a DemoCell, falling back to skin 0 when
 * the selected skin is null.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace game.ui
{
    sealed class GridFactory_Nothing : IGridFactory
    {
        public IDataPane pane { get; set; }

        public ISelectableItem CreateInstance(object data, int index)
        {
            Component c = pane as Component;
            var isFixRender = c && c.GetComponent<GridLayoutFixRenderer_Dll>();
            var s = pane.GetSkinAt(pane.skinIndex);
            if (isFixRender)
            {
                return new FixSelecableItem(s);
            }

            s = s ?? pane.GetSkinAt(0);
            ISelectableItem item = new DemoCell();
            item.SetPrefab(s);
            return item;
        }

        public void Dispose()
        {
        }
    }
}
