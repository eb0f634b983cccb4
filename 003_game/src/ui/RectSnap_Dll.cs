/*
 * Places its own rect next to, or aligned with, a target rect during Unity's layout pass. For each
 * axis it first refreshes the layout input of the target's active layout components. It then reads
 * the target's bounds relative to this object's parent and positions itself by the first matching
 * snap flag for that axis, keeping its current size. The position on a snapped axis is marked as
 * driven so it cannot be edited by hand.
 */
namespace game.ui
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using pure.refactor;
    using pure.ui;
    using pure.utils.memory;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public abstract class RectSnap_Dll : UIBehaviour, ILayoutSelfController
    {
        /// <summary>
        /// Horizontal and vertical flags can be combined; within one axis only the first set flag
        /// in declaration order is used.
        /// </summary>
        [Flags]
        public enum Snap
        {
            TopTop = 0x01,
            TopBottom = 0x02,
            BottomTop = 0x04,
            BottomBottom = 0x08,

            Left_Left = 0x10,
            Left_Right = 0x20,
            Right_Left = 0x40,
            Right_Right = 0x80
        }

        /// <summary>
        /// Axis masks used to skip a layout pass when no flag for that axis is set.
        /// </summary>
        private const Snap HORIZONTAL = Snap.Left_Left | Snap.Left_Right | Snap.Right_Left | Snap.Right_Right;
        private const Snap VERTICAL = Snap.TopTop | Snap.TopBottom | Snap.BottomTop | Snap.BottomBottom;

        [SerializeField] private RectTransform _target;

        [SerializeField] [EnumFlag] private Snap _snap;

        private RectTransform _rectTransform;

        public RectTransform rectTransform
        {
            get
            {
                if (!_rectTransform) _rectTransform = GetComponent<RectTransform>();

                return _rectTransform;
            }
        }

        private DrivenRectTransformTracker _tracker;

        private Rect _targetRect;

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        private void SetLayoutAt(int axis)
        {
            // Own size on the axis is kept; only the inset from the parent's left or bottom edge
            // changes.
            var size = rectTransform.rect.size[axis];
            if (axis == 0)
            {
                var has = false;
                var pos = 0f;
                if ((_snap & Snap.Left_Left) != 0)
                {
                    pos = _targetRect.x;
                    has = true;
                }
                else if ((_snap & Snap.Left_Right) != 0)
                {
                    pos = _targetRect.xMax;
                    has = true;
                }
                else if ((_snap & Snap.Right_Left) != 0)
                {
                    // Puts this rect's right edge on the target's left edge. For example, target x
                    // 20 and own width 50 give an inset of -30, spanning -30 to 20.
                    pos = _targetRect.x - size;
                    has = true;
                }
                else if ((_snap & Snap.Right_Right) != 0)
                {
                    pos = _targetRect.xMax - size;
                    has = true;
                }

                if (has)
                {
                    _tracker.Add(this, rectTransform, DrivenTransformProperties.AnchoredPositionX);
                    rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, pos, size);
                }
            }
            else
            {
                var has = false;
                var pos = 0f;
                if ((_snap & Snap.TopTop) != 0)
                {
                    // Vertical insets are measured from the parent's bottom, so aligning a top
                    // edge subtracts this rect's height from the target position.
                    pos = _targetRect.yMax - size;
                    has = true;
                }
                else if ((_snap & Snap.TopBottom) != 0)
                {
                    pos = _targetRect.y - size;
                    has = true;
                }
                else if ((_snap & Snap.BottomTop) != 0)
                {
                    pos = _targetRect.yMax;
                    has = true;
                }
                else if ((_snap & Snap.BottomBottom) != 0)
                {
                    pos = _targetRect.y;
                    has = true;
                }

                if (has)
                {
                    _tracker.Add(this, rectTransform, DrivenTransformProperties.AnchoredPositionY);
                    rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, pos, size);
                }
            }
        }

        void internal_calc_target(Action<ILayoutElement> action)
        {
            using (var recycle = new RecycleListVO<ILayoutElement>())
            {
                var _layouts = recycle.list;
                _target.GetComponents<ILayoutElement>(_layouts);
                for (var i = 0; i < _layouts.Count; i++)
                {
                    var b = _layouts[i] as Behaviour;
                    // Only enabled Behaviour components are asked to recalculate; a layout element
                    // that is not a Behaviour fails the cast and is skipped.
                    if (!b || ReferenceEquals(b, null) || !b.isActiveAndEnabled) continue;
                    action.Invoke(_layouts[i]);
                }

                // Bounds are requested relative to this object's parent, whose left and bottom
                // edges the insets are applied from.
                _targetRect = _target.GetBounds(transform.parent as RectTransform);
            }
        }

        public void SetLayoutHorizontal()
        {
            // Unity runs the horizontal pass before the vertical one, so clearing here resets the
            // driven properties once per pass and the vertical step adds to them.
            _tracker.Clear();

            if (!_target || (_snap & HORIZONTAL) == 0) return;

            internal_calc_target(o => o.CalculateLayoutInputHorizontal());

            SetLayoutAt(0);
        }

        public void SetLayoutVertical()
        {
            if (!_target) return;
            if (!_target || (_snap & VERTICAL) == 0) return;

            internal_calc_target(o => o.CalculateLayoutInputVertical());

            SetLayoutAt(1);
        }

        protected void SetDirty()
        {
            if (!IsActive()) return;

            // During a layout rebuild, the mark is deferred one frame through a coroutine instead
            // of being made immediately.
            if (!CanvasUpdateRegistry.IsRebuildingLayout())
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            else
                StartCoroutine(DelayedSetDirty(rectTransform));
        }

        private static IEnumerator DelayedSetDirty(RectTransform rect)
        {
            yield return null;
            LayoutRebuilder.MarkLayoutForRebuild(rect);
        }

        protected override void OnDisable()
        {
            _tracker.Clear();

            // Marking after clearing lets the layout recompute with this rect no longer driven.
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);

            base.OnDisable();
        }
    }
}
