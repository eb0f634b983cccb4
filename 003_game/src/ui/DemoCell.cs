/*
 * Demo list cell that shows its index in a text child, and measures its size from a pooled
 * renderer when it has none.
 */
using pure.lang;
using pure.ui;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.UI;

namespace game.ui {
    public class DemoCell : SelectableItemBase {
        private TextBase _text;

        /// <summary>
        /// Without a live renderer, one is borrowed from the pool just to draw and read sizeDelta;
        /// it is then released and isDirty is set, so measuring leaves no renderer attached.
        /// </summary>
        protected override void CalcPreferSize() {
            var have = renderer;
            if (!have) {
                CreateTempRenderer(prefab);
            }

            DrawData();
            preferSize = renderer.sizeDelta;
            if (!have) {
                ClearRenderer();
                isDirty = true;
            }
        }

        void CreateTempRenderer(GameObject template) {
            renderer = GameObjectPool.Get(template).GetComponent<RectTransform>();
            if (renderer != null) {
                renderer.gameObject.SetActive(true);
                OnRenderInit();
            }
        }

        protected override void OnRenderInit() {
            _text = renderer.GetComponentInChildren<TextBase>();
            DrawData();
        }

        protected override void OnRenderClear() { _text = null; }

        protected override void DrawData() {
            if (_text) {
                _text.text = index.ToString();
            }
        }
    }
}
