/*
 * Generic selectable cell that measures its preferred size by drawing into a renderer, and borrows
 * one from the pool when it has none.
 */
using pure.utils.memory;
using UnityEngine;
using UnityEngine.UI;

namespace game.ui {
    public sealed class SelectableItem : SelectableItemBase {
        protected override void CalcPreferSize() {
            var have = renderer;
            if (!have) {
                create_temp(prefab);
            }

            DrawData();

            // Every UICore child is redrawn at once so its content is current before layout is
            // measured.
            using (var list = new RecycleListVO<pure.ui.UICore>())
            {
                renderer.GetComponentsInChildren<pure.ui.UICore>(list.list);
                foreach (var c in list.list)
                {
                    c.DrawNow();
                }
            }

            var elem = renderer.GetComponent<ILayoutElement>();
            var rt = renderer.GetComponent<RectTransform>();
            // With a layout element on the root, layout is rebuilt at once and the preferred width
            // and height are read; otherwise the current sizeDelta is taken.
            if (elem != null) {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
                preferSize = new Vector2(LayoutUtility.GetPreferredWidth(rt),
                    LayoutUtility.GetPreferredHeight(rt));
            }
            else {
                preferSize = renderer.sizeDelta;
            }
            // A borrowed renderer is given back and isDirty is set.
            if (!have) {
                ClearRenderer();
                isDirty = true;
            }
        }

        private void create_temp(GameObject template) {
            renderer = GameObjectPool.Get(template).GetComponent<RectTransform>();
            if (renderer != null) {
                renderer.gameObject.SetActive(true);
                OnRenderInit();
            }
        }
    }
}
