/*
 * Places the pane's items evenly around a circle and lets the user spin the container by dragging.
 * After release the spin coasts and then snaps to an item slot. CalcItemPos gives each index its
 * share of the full turn plus offsetAngle, and can keep index 0 at the center. Visibility is
 * judged by the item's angle after the container's rotation, compared with showRange. Items are
 * counter-rotated so they stay upright, and the rotation can also be set or read as a fraction of
 * a full turn.
 */
using System;
using game.ui;
using pure.ticker;
using pure.ui;
using pure.utils.task;
using UnityEngine;
using UnityEngine.UI;
using  UnityEngine.EventSystems;

namespace dl.UI
{
    [ExecuteInEditMode]
    public sealed class GridLayout_Circle : GridLayoutCore, IDragHandler, IBeginDragHandler, IEndDragHandler,IInitializePotentialDragHandler, IValueField<float>, IUIElement
    {
        // 调整物品的半径
        public float radius = 1;

        public bool clockwise = true;
        private RectTransform _rectTransform;
        private int _dataLen;
        public float offsetAngle;
        private float _rotateVelocity;
        public float decelerationRate = 0.135f;
        public Vector2 showRange;
        public bool manualRotate = true;
        private bool _isDragging;

        private RectTransform _viewRect;
        private RectTransform _container;
        private ItemPane_Dll _itemPane;
        private UICore _scrollTarget;
        public bool centerStart;

        /// <summary>
        /// Needs an ItemPane_Dll on the same object; its rectTransform is the container that gets
        /// rotated.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            _rectTransform = GetComponent<RectTransform>();
            _itemPane = GetComponent<ItemPane_Dll>();
            _container = _itemPane.rectTransform;
            _viewRect = (RectTransform) transform;
            _scrollTarget = pane as UICore;
        }

        public override void Position(ISelectableItem item)
        {
            var pos = CalcItemPos(item.index);
            item.MoveTo(pos.position);
        }

        public override void CalcColumnRow(ISelectableItem item, int index)
        {
            item.row = 0;
            item.column = 0;
        }

        public override void CalcContentSize(Rect v, bool c, ref Vector2 output)
        {
            throw new System.Exception("Not Supported");
        }

        public override bool CalcItemVisible(object data, int index, Rect renderRect, bool clipping)
        {
            if (centerStart && index == 0) return true;
            var pos = CalcItemPos(index);
            // Atan2 gives -180 to 180. For a point below the x-axis both corrections apply, adding
            // 360 in total, so -90 becomes 270. The result lies in 0 to 360, and showRange uses
            // those degrees.
            var angle = Mathf.Atan2(pos.y, pos.x) * Mathf.Rad2Deg;
            if (angle < 0)
                angle += 180;
            if (pos.y < 0)
                angle += 180;
            var containerRotateAngle = angle + _container.localEulerAngles.z;
            containerRotateAngle = Normalize(containerRotateAngle);
            return containerRotateAngle >= showRange.x && containerRotateAngle <= showRange.y;
        }

        /// <summary>
        /// Example: 4 items, clockwise, offsetAngle 0 put index 1 at -90°, which is (0, -radius).
        /// With centerStart, index 0 sits at the origin and the rest share length - 1 slots. Only
        /// the rect's position is used.
        /// </summary>
        public override Rect CalcItemPos(int index)
        {
            if (centerStart)
            {
                if (index == 0) return new Rect(0, 0, 1, 1);
                index--;
            }

            var rect = default(Rect);
            if (pane == null) return rect;
            _dataLen = pane.length;
            var dataLen = centerStart ? _dataLen - 1 : _dataLen;
            var angle = (clockwise ? -1 : 1) * index * 2 * Mathf.PI / dataLen + offsetAngle * Mathf.Deg2Rad;
            rect.x = radius * Mathf.Cos(angle);
            rect.y = radius * Mathf.Sin(angle);
            rect.width = 1;
            rect.height = 1;
            return rect;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!manualRotate) return;
            _isDragging = true;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!manualRotate) return;
            _isDragging = false;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!manualRotate) return;
            // The previous and current pointer positions are both mapped into the view's local
            // space, and the rotation is applied only when both mappings succeed.
            var h0 = RectTransformUtility.ScreenPointToLocalPointInRectangle(_viewRect, eventData.position - eventData.delta, eventData.pressEventCamera, out var p0);
            var h1 = RectTransformUtility.ScreenPointToLocalPointInRectangle(_viewRect, eventData.position, eventData.pressEventCamera, out var p1);
            if (h0 & h1)
            {
                // Vector2.Angle is unsigned, so the sign of the cross product's z sets the turning
                // direction.
                var offsetAngle = Vector2.Angle(p0, p1);
                offsetAngle = Vector3.Cross(p0, p1).z < 0 ? -offsetAngle : offsetAngle;
                var eulerAngles = _container.localEulerAngles;
                eulerAngles.z += offsetAngle;
                _container.localEulerAngles = eulerAngles;
                // The speed in degrees per second is smoothed toward the latest drag speed.
                // LateUpdate coasts on it after release.
                var velocity = offsetAngle / Time.unscaledDeltaTime;
                _rotateVelocity = Mathf.Lerp(_rotateVelocity, velocity, Time.unscaledDeltaTime * 10);
            }
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Maps any angle into 0 to 360, for example -30 to 330 and 725 to 5.
        /// </summary>
        private float Normalize(float angle)
        {
            return (angle % 360 + 360) % 360;
        }

        /// <summary>
        /// The first RectTransform on each rendering item gets the container's z rotation negated,
        /// so the item stays upright while the container turns.
        /// </summary>
        private void items_center()
        {
            var renderItems = _itemPane.GetRenderItems();
            foreach (var item in renderItems)
                if (item.rendering)
                {
                    var r = _container.localEulerAngles;
                    r.z = -r.z;
                    item.GetComponentInChildren<RectTransform>().localEulerAngles = r;
                }
        }

        private void LateUpdate()
        {
            if (!manualRotate) return;
            var d = Time.unscaledDeltaTime;
            if (!_isDragging && _rotateVelocity != 0)
            {
                var eulerAngles = _container.localEulerAngles;
                var from = Normalize(eulerAngles.z);
                // The decay factor depends on elapsed time, not frame count. With 0.135 the speed
                // would fall to 13.5% over one second.
                _rotateVelocity *= Mathf.Pow(decelerationRate, d);
                eulerAngles.z += _rotateVelocity * d;
                _container.localEulerAngles = eulerAngles;
                _dataLen = pane.length;
                var dataLen = centerStart ? _dataLen - 1 : _dataLen;
                // Spinning stops once the rounded angle lands on or passes a slot boundary. Otherwise it
                // keeps turning at a fixed 50°/s toward the next one. With 6 items, the slots are
                // 60° apart (integer division).
                var slot = dataLen > 0 ? 360 / dataLen : 0;
                if (slot == 0)
                    _rotateVelocity = 0;
                else if (Math.Round(Normalize(eulerAngles.z)) % slot == 0)
                    _rotateVelocity = 0;
                else if (Math.Floor(from / slot) != Math.Floor(Normalize(eulerAngles.z) / slot))
                {
                    // When a slot boundary is crossed, the angle snaps to the nearest multiple of
                    // slot.
                    eulerAngles.z = (float) (Math.Round(Normalize(eulerAngles.z) / slot) * slot);
                    _container.localEulerAngles = eulerAngles;
                    _rotateVelocity = 0;
                }
                else
                    _rotateVelocity = _rotateVelocity < 0 ? -50 : 50;
            }

            // While the container turns, items are re-oriented and the pane is invalidated so it
            // refreshes.
            if (_isDragging || _rotateVelocity != 0)
            {
                items_center();
                _scrollTarget.Invalidate();
            }
        }

        protected override void OnDisable()
        {
            // Clears the counter-rotation given to items while they were turning.
            if (_itemPane)
            {
                var renderItems = _itemPane.GetRenderItems();
                foreach (var item in renderItems)
                    item.GetComponentInChildren<RectTransform>().localEulerAngles = Vector3.zero;
            }
        }

        public void SetValue(float val)
        {
            // A value of 0.25 turns the container to 90°.
            _container.localEulerAngles = new Vector3(0, 0, val*360);
            items_center();
        }

        public float GetValue()
        {
            // localEulerAngles.z reads back in 0 to 360, so the result lies in 0 to 1.
            return _container.localEulerAngles.z / 360;
        }

        string IUIElement.name => name;
        Transform IUIElement.transform => transform;
    }
}
