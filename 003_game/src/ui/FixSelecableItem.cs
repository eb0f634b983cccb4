/*
 * Wraps a GameObject that already exists as a selectable cell, so it never creates, pools or
 * releases a renderer, and never moves. Its "focus" child, if present, is hidden and used as the
 * focus object.
 */
using System;
using pure.lang;
using pure.utils.memory;
using UnityEngine;

namespace game.ui {
    public class FixSelecableItem : SelectableItemBase {
        private bool _inited;

        public FixSelecableItem(GameObject go) {
            renderer = go.GetComponent<RectTransform>();
            var tr = renderer.Find("focus") as RectTransform;
            if (tr) {
                GameObjectUtils.SetActive(tr.gameObject, false);
                focus = tr.gameObject;
            }

            XLang.RestoreUI(renderer);
        }

        protected override void CreateRenderer(GameObject template, RectTransform p) {}
        protected override void ClearRenderer() {}

        /// <summary>
        /// The item action's OnInit runs at most once: on the first AddToParent, and only if an
        /// action is already set then. The parent argument is ignored.
        /// </summary>
        public override void AddToParent(RectTransform parent) {
            if (!_inited && itemAction != null) {
                itemAction.OnInit(this, data);
            }

            _inited = true;
        }

        public override void RemoveFromParent(bool autoDispose) {
            if (autoDispose) {
                Dispose();
            }
        }

        protected override void CalcPreferSize() { throw new NotImplementedException("not suppose happen"); }

        protected override void InternalMove(bool onInital) {}
    }
}
