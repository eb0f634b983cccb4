/*
 * Positions its RectTransform during Unity's layout pass, using a target that may be a
 * RectTransform, any Component, a Vector2, a UIRendererBase, or snap settings read from a Lua
 * table. Setting target marks the layout dirty. The layout system then calls SetLayoutHorizontal
 * and SetLayoutVertical, which send each axis either to a Snap extension call or, for SnapData, to
 * an inset from a parent edge. Each axis that was handled has its anchored position registered
 * with the tracker as driven. Disabling drops the target and releases the tracker.
 */
using System.Collections;
using System.Collections.Generic;
using pure.ui;
using pure.utils;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;

namespace game.ui
{
    [ExecuteInEditMode]
    public abstract class AutoPosition_Dll : UIBehaviour, IUIElement, ILayoutSelfController, IAutoPosition
    {
        public enum Horizontal
        {
            Left = 0, Auto = 1, Right = 2,
        }

        public enum Vertical
        {
            Top = 0, Auto = 1, Bottom = 2
        }

        /// <summary>
        /// Per-axis snap settings. Auto makes that axis follow target; any other value pins the
        /// rect to the chosen parent edge, offset by margin on that axis.
        /// </summary>
        public class SnapData
        {
            public Horizontal horizonal;
            public Vertical vertical;

            public object target;

            public Vector2 margin;


            public SnapData()
            {
            }

            /// <summary>
            /// A key missing from the table leaves horizontal or vertical at 1, which is Auto, so
            /// an empty table snaps both axes to target.
            /// </summary>
            public SnapData(LuaTable tb)
            {
                int enumvalue;
                horizonal = (Horizontal)(tb.TryGet("horizontal", out enumvalue) ? enumvalue : 1);
                vertical = (Vertical)(tb.TryGet("vertical", out enumvalue) ? enumvalue : 1);
                tb.TryGet("target", out target);
                tb.TryGet("marginX", out margin.x);
                tb.TryGet("marginY", out margin.y);
            }
        }

        private RectTransform _rectTransform;
        
        /// <summary>
        /// Looks up the RectTransform on first access and caches it for every later call.
        /// </summary>
        protected RectTransform rectTransform
        {
            get { return _rectTransform ?? (_rectTransform = GetComponent<RectTransform>()); }
        }

        private object _target;

        public object target
        {
            get { return _target; }
            set
            {
                // This is a reference comparison. A LuaTable is swapped for a new SnapData, so
                // assigning the same table again does not match the stored SnapData and builds a
                // fresh one.
                if (_target == value)
                    return;

                _target = value;

                if (_target is LuaTable)
                {
                    _target = new SnapData((LuaTable)_target);
                }

                SetDirty();
            }
        }

        protected override void OnEnable()
        {
            SetDirty();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetDirty();
        }

        /// <summary>
        /// Axis 0 is horizontal and 1 is vertical. Auto on the given axis follows the target; any
        /// other value uses margin placement.
        /// </summary>
        private void snap_to_snap(SnapData snap, int axis)
        {
            if (axis == 0 ? snap.horizonal == Horizontal.Auto : snap.vertical == Vertical.Auto)
            {
                snap_to_target_axis(rectTransform, snap.target, axis);
            }
            else
            {
                snap_to_margin_axis(rectTransform, snap, axis);
            }
        }

        private static void snap_to_margin_axis(RectTransform rect, SnapData data, int axis)
        {
            var edge = RectTransform.Edge.Left;

            if (axis == 0)
            {
                // Only Left or Right reaches this point from snap_to_snap, so anything other than
                // Left means the right edge; the vertical case likewise means Top or Bottom.
                edge = data.horizonal == Horizontal.Left ? RectTransform.Edge.Left : RectTransform.Edge.Right;
            }
            else
            {
                edge = data.vertical == Vertical.Top ? RectTransform.Edge.Top : RectTransform.Edge.Bottom;
            }

            // With a layout element present, the preferred size is used; otherwise the current
            // sizeDelta is kept. Example: horizontal Right, margin.x 20 and sizeDelta.x 100 place
            // the rect 20 units in from the parent's right edge, 100 wide.
            float size = rect.GetComponent<ILayoutElement>() != null ?
                LayoutUtility.GetPreferredSize(rect, axis)
                : rect.sizeDelta[axis];

            rect.SetInsetAndSizeFromParentEdge(edge, data.margin[axis], size);
        }

        private static void snap_to_target_axis(RectTransform rect, object target, int axis)
        {
            if (target == null)
                return;

            // RectTransform is tested before Component because it is also a Component; both
            // branches end in the same Snap call.
            if (target is RectTransform)
            {
                rect.Snap((RectTransform)target, axis);
            }
            else if (target is Component)
            {
                rect.Snap(((Component)target).GetComponent<RectTransform>(), axis);
            }
            else if (target is Vector2)
            {
                var position = (Vector2)target;
                rect.Snap(position, Vector2.zero, axis);
            }
            else if (target is UIRendererBase)
            {
                UIRendererBase ab = (UIRendererBase)target;
                rect.Snap(ab.GetTransform() as RectTransform, axis);
            }
        }


        /// <summary>
        /// Chooses by the runtime type of target. A null target, or a type not listed, leaves the
        /// rect untouched and registers nothing.
        /// </summary>
        private void HandleSelfFittingAlongAxis(int axis)
        {
            var fitted = false;

            if (target is RectTransform)
            {
                rectTransform.Snap((RectTransform)target, axis);
                fitted = true;
            }
            else if (target is Component)
            {
                rectTransform.Snap(((Component)target).GetComponent<RectTransform>(), axis);
                fitted = true;
            }
            else if (target is Vector2)
            {
                var position = (Vector2)target;
                rectTransform.Snap(position, Vector2.zero, axis);
                fitted = true;
            }
            else if (target is UIRendererBase)
            {
                UIRendererBase ab = (UIRendererBase)target;
                rectTransform.Snap(ab.GetTransform() as RectTransform, axis);
                fitted = true;
            }
            else if (target is SnapData)
            {
                snap_to_snap((SnapData)target, axis);
                fitted = true;
            }

            // The anchored position is registered as driven only when a branch ran, so a rect with
            // no target stays editable.
            if (fitted)
            {
                var axisDriven = axis == 0 ? DrivenTransformProperties.AnchoredPositionX : DrivenTransformProperties.AnchoredPositionY;
                _tracker.Add(this, rectTransform, axisDriven);
            }
        }

        public void SetLayoutHorizontal()
        {
            HandleSelfFittingAlongAxis(0);
        }

        public void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1);
        }

        private DrivenRectTransformTracker _tracker;

        /// <summary>
        /// An inactive component skips marking, and OnEnable calls this again later. While a
        /// rebuild is running, the mark is handed to a coroutine that waits one frame before
        /// issuing it.
        /// </summary>
        protected void SetDirty()
        {
            if (!IsActive())
            {
                return;
            }

            if (!CanvasUpdateRegistry.IsRebuildingLayout())
            {
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            }
            else
            {
                StartCoroutine(DelayedSetDirty(rectTransform));
            }
        }

        static IEnumerator DelayedSetDirty(RectTransform rect)
        {
            yield return null;
            LayoutRebuilder.MarkLayoutForRebuild(rect);
        }

        protected override void OnDisable()
        {
            // After the target is cleared, a re-enabled component has nothing to snap to until
            // target is set again. Releasing the tracker unlocks the anchored position, and the
            // final mark lets the parents lay out again without it.
            _target = null;

            _tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }
    }
}
