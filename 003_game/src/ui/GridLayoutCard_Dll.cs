/*
 * Lays items out as a carousel along one axis. Item i sits at i * cardSize plus a shared scroll
 * position, wrapped into a window one content length wide. AnimationCurves turn its place in the
 * viewport into scale, depth, alpha and a position factor. Drag callbacks move the scroll position
 * directly; LateUpdate then eases it back inside bounds, settles on a snap target, or coasts with
 * decaying velocity. Each change goes through set_anchor, which asks the pane's UICore to
 * reposition items, and UpdateDepth reorders items by the curve depth. CalcContentSize must run
 * before positioning, because it sets the viewport and content lengths both read.
 */
using pure.ui;
using pure.utils.tween;
using pure.utils.debug;
using System;
using System.Collections.Generic;
using pure.utils.memory;
using pure.utils.task;

using UnityEngine;
using UnityEngine.EventSystems;

namespace game.ui
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class GridLayoutCard_Dll : GridLayoutCore, IDragHandler, IBeginDragHandler, IEndDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction
        {
            Horizontal,
            Vetical
        }
        /// <summary>
        /// Each curve is sampled at the item's place in the viewport: 0 at minus half the viewport,
        /// 0.5 at the centre and 1 at plus half (see evaluate).
        /// </summary>
        public AnimationCurve position = new AnimationCurve();
        public AnimationCurve depth = new AnimationCurve();
        public AnimationCurve scaleX = new AnimationCurve();
        public AnimationCurve scaleY = new AnimationCurve();
        public AnimationCurve alpha = new AnimationCurve();
        public Direction direction;

        public float cardSize = 100;


        [SerializeField]
        public float elasticity = 0.1f;
        [SerializeField]
        public float declerationRate = 0.135f;
        [SerializeField]
        public bool inertia = true;
        [SerializeField]
        public bool loop = true;
        [SerializeField]
        public bool exact = false;
        [SerializeField]
        public float sensitivity = 1f;

        private Vector2 _velocity = Vector2.zero;
        private Vector2 _currentPosition = Vector2.zero;
        private Vector2 _prevPosition = Vector2.zero;


        private bool _blocked = true;
        public bool debugTest = false;
        Vector2 _viewportSize;
        Vector2 _pointStartLocalCursor;
        Vector2 _contentStartPoint;
        float _contentSize;
        RectTransform _rect;

        /// <summary>
        /// Horizontal carousels reject drags whose vertical delta is larger, and vertical ones the
        /// reverse; equal deltas are accepted.
        /// </summary>
        static bool is_dragable(PointerEventData data, Direction dir)
        {
            float x = Mathf.Abs(data.delta.x), y = Mathf.Abs(data.delta.y);
            if (dir != Direction.Horizontal && x > y) return false;
            if (dir != Direction.Vetical && y > x) return false;
            return true;
        }


        public override bool depthSensitive
        {
            get { return true; }
        }

        public override bool forceReposition
        {
            get { return true; }
        }

        bool _dragging;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!_rect) _rect = GetComponent<RectTransform>();

            if (_comparer == null)
                _comparer = new CompareMethod();
            // When the pane is not a UICore, this is null and LateUpdate and OnDrag do nothing.
            _scrollTarget = pane as UICore;

            prepare_test_data();
        }


        void prepare_test_data()
        {
        }




        public override void Position(ISelectableItem item)
        {

            Vector2 pos = calc_position(item.index);
            put_position(item, pos, (int)direction);
        }

        /// <summary>
        /// Only the axis component of pos drives the curves, and that component is then multiplied
        /// by the position curve. Example: viewport width 800 and x 200 sample at 200 / 800 + 0.5 =
        /// 0.75; a position curve value of 0.8 there moves the item to x 160.
        /// </summary>
        void put_position(ISelectableItem item, Vector2 pos, int axis)
        {
            item.SetScale(evaluate(pos[axis], _viewportSize[axis], scaleX), evaluate(pos[axis], _viewportSize[axis], scaleY));
            item.depth = evaluate(pos[axis], _viewportSize[axis], depth);
            item.alpha = evaluate(pos[axis], _viewportSize[axis], alpha);
            var ratio = evaluate(pos[axis], _viewportSize[axis], position);
            pos[axis] *= ratio;

            item.MoveTo(pos);
        }

        static float evaluate(float pos, float viewWidth, AnimationCurve curve)
        {
            var ratio = pos / viewWidth + 0.5f;
            return curve.Evaluate(ratio);
        }



        public void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            if (!this.isActiveAndEnabled) return;
            if (!is_dragable(eventData, direction))
                return;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rect, eventData.position, eventData.pressEventCamera, out _pointStartLocalCursor);
            _dragging = true;
            _contentStartPoint = _currentPosition;
        }

        public void OnDrag(PointerEventData eventData)
        {
            Vector2 localCursor;
            if (!_dragging || eventData.button != PointerEventData.InputButton.Left)
                return;
            if (!this.isActiveAndEnabled || !_scrollTarget) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_rect, eventData.position, eventData.pressEventCamera, out localCursor)) return;
            // p is the scroll position the cursor implies: the position at drag start plus how far
            // the cursor has moved in local space since then.
            var p = _contentStartPoint + localCursor - _pointStartLocalCursor;

            var offset = calc_offset(p - _currentPosition);
            var pos = new Vector2();
            var axis = (int)direction;
            pos[axis] = p[axis] + offset[axis];
            if (!offset[axis].Equals(0))
            {
                pos[axis] -= rubber_delta(offset[axis], _contentSize);
            }

            set_anchor(pos);
        }

        /// <summary>
        /// Grows with overStretching, keeps its sign and stays below viewSize in magnitude.
        /// Example: overStretching 100 and viewSize 1000 give (1 - 1 / 1.055) * 1000, about 52.
        /// </summary>
        static float rubber_delta(float overStretching, float viewSize)
        {
            return (float)((1 - (1 / ((Math.Abs(overStretching) * 0.55 / viewSize) + 1))) * viewSize * Mathf.Sign(overStretching));
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            // Velocity is kept, so LateUpdate can coast or snap after release.
            _dragging = false;
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            // A new press zeroes velocity, so touching the carousel halts any coasting.
            _velocity = Vector2.zero;
        }






        UICore _scrollTarget;
        float _distanceToTarget, _targetPosition;

        protected void LateUpdate()
        {
            // The first pass after enabling also disables other drag handlers beneath this object.
            if (!_scrollTarget || !_scrollTarget.IsActive())
                return;

            ensure_unblocked();

            var axis = (int)direction;
            var deltaTime = Time.unscaledDeltaTime;

            Vector2 offset = calc_offset(Vector2.zero);
            if (!_dragging && (offset != Vector2.zero || _velocity != Vector2.zero))
            {
                var position = _currentPosition;

                // Outside the bounds: SmoothDamp back toward the violated bound over elasticity
                // seconds, drop speeds under 1 to zero, and cancel any snap target.
                if (!offset[axis].Equals(0))
                {
                    var axisVelocity = _velocity[axis];
                    position[axis] = Mathf.SmoothDamp(_currentPosition[axis], _currentPosition[axis] + offset[axis], ref axisVelocity, elasticity, float.PositiveInfinity, deltaTime);
                    if (Mathf.Abs(axisVelocity) < 1f)
                        axisVelocity = 0f;
                    _velocity[axis] = axisVelocity;
                    _distanceToTarget = 0f;
                }
                else if (!_distanceToTarget.Equals(0))
                {
                    //data is playing tweening 
                    var axisVelocity = _velocity[axis];
                    // Snapping: SmoothDamp toward _targetPosition; once the speed falls under 1,
                    // the position lands exactly on the target and the snap ends.
                    position[axis] = Mathf.SmoothDamp(_currentPosition[axis], _targetPosition, ref axisVelocity, elasticity, float.PositiveInfinity, deltaTime);
                    if (Mathf.Abs(axisVelocity) < 1f)
                    {
                        axisVelocity = 0f;
                        _distanceToTarget = 0;
                        position[axis] = _targetPosition;    //to avoid rounding errors
                    }

                    _distanceToTarget = _targetPosition - position[axis];
                    _velocity[axis] = axisVelocity;
                }
                else if (inertia)
                {
                    // Coasting: velocity decays by declerationRate per second. Example: 0.135 at a
                    // 1/60 s frame keeps about 96.7% of the speed, and after one second about
                    // 13.5%.
                    _velocity[axis] *= Mathf.Pow(declerationRate, deltaTime);
                    if (Mathf.Abs(_velocity[axis]) < 1f)
                        _velocity[axis] = 0f;
                    var deltaPosition = _velocity[axis] * deltaTime;
                    position[axis] += deltaPosition;
                }
                else
                {
                    _velocity[axis] = 0;
                }

                // The position is written only while some velocity remains.
                if (_velocity != Vector2.zero)
                {
                    set_anchor(position);
                }
            }

            if (_dragging && inertia)
            {
                var position = _currentPosition;
                // While dragging, velocity is estimated from the last frame's movement and blended
                // in with weight deltaTime * 10, about 0.17 at 60 fps.
                var newVelocity = (position - _prevPosition) / deltaTime;
                _velocity = Vector3.Lerp(_velocity, newVelocity, deltaTime * 10);

                if (exact)
                {
                    // The snap target is the nearest card slot plus a number of slots scaled by
                    // velocity. Example: cardSize 100, position -240, velocity -500 and
                    // sensitivity 1 give round(-2.4) = -2 plus round(-5) = -5, so the target is
                    // -700. When loop is off, it is clamped between -contentSize and 0.
                    var fix = (int)Mathf.Round(_currentPosition[axis] / cardSize);
                    var add = (int)Mathf.Round(_velocity[axis] * sensitivity / cardSize);
                    _targetPosition = cardSize * (fix + add);
                    if (!loop)
                    {
                        if (_targetPosition > 0) _targetPosition = 0;
                        if (_targetPosition < -_contentSize) _targetPosition = -_contentSize;
                    }

                    _distanceToTarget = _targetPosition - _currentPosition[axis];
                }
            }

            // Stored every frame, so the velocity estimate above spans exactly one frame.
            _prevPosition = _currentPosition;
        }
        CompareMethod _comparer;
        private int _dataLen;

        /// <summary>
        /// Orders by ascending depth; a null x returns -1 and a null y returns 1.
        /// </summary>
        class CompareMethod : IComparer<ISelectableItem>
        {
            public int Compare(ISelectableItem x, ISelectableItem y)
            {
                if (x == null) return -1;
                if (y == null) return 1;
                if (x.depth > y.depth) return 1;
                if (x.depth < y.depth) return -1;
                return 0;
            }
        }





        /// <summary>
        /// Skips unchanged positions, so the pane is invalidated only on real movement.
        /// </summary>
        void set_anchor(Vector2 anchor)
        {
            if (_currentPosition != anchor)
            {
                _currentPosition = anchor;
                _scrollTarget.Invalidate(InvalidateType.Position);
            }
        }




        Vector2 calc_position(int index)
        {
            return calc_position(index, (int)direction);
        }

        /// <summary>
        /// Shifts the raw position by whole content lengths so it stays near the window from -half
        /// to +half, whether or not loop is set. Example: 10 cards of 100 give content 1000 and
        /// half 500. Index 9 at scroll 0 gives 900, shifted back one length to -100. Index 0 at
        /// scroll -1300 has its trailing edge at -1200 and is shifted forward to -300.
        /// </summary>
        Vector2 calc_position(int index, int axis)
        {
            var position = new Vector2();
            var half = _contentSize * 0.5f;
            position[axis] = (index) * cardSize + _currentPosition[axis];
            var min = position[axis] + cardSize;
            if (min < -half)
            {
                var step = (int)((half - min) / _contentSize);
                position[axis] += step * _contentSize;
            }

            if (position[axis] > half)
            {
                var step = (int)((position[axis] + half) / _contentSize);
                position[axis] -= step * _contentSize;
            }
            return position;
        }

        /// <summary>
        /// With loop on there are no bounds. Otherwise the scroll position must stay between
        /// -contentSize and 0, and the result is the distance from the current position to
        /// whichever bound current + delta passes. Example: contentSize 1000, current 50 and delta
        /// 0 give -50.
        /// </summary>
        Vector2 calc_offset(Vector2 delta)
        {
            if (loop)
                return Vector2.zero;
            var offset = new Vector2();
            var anchor = (int)direction;
            var fixedPos = -_contentSize;
            var fixAt = _currentPosition + delta;
            if (fixAt[anchor] < fixedPos)
            {
                offset[anchor] = fixedPos - _currentPosition[anchor];
            }
            if (fixAt[anchor] > 0)
            {
                offset[anchor] = 0 - _currentPosition[anchor];
            }
            return offset;
        }

        public override Rect CalcItemPos(int index)
        {
            throw new NotSupportedException();
        }

        protected override void OnDisable()
        {
            // Re-arms ensure_unblocked for the next enable.
            _blocked = true;
            base.OnDisable();
        }

        public override void CalcContentSize(Rect viewport, bool clipping, ref Vector2 size)
        {
            // Records the item count, viewport size and content length (items * cardSize) that
            // positioning reads. The reported size is the viewport when clipping and zero
            // otherwise.
            _dataLen = pane.length;

            _viewportSize = size;
            _viewportSize = viewport.size;

            size = clipping ? viewport.size : Vector2.zero;


            _contentSize = this._dataLen * cardSize;
        }




        /// <summary>
        /// Runs once per enable and disables every other IDragHandler behaviour on this object and
        /// its children.
        /// </summary>
        void ensure_unblocked()
        {
            if (_blocked)
            {
                IDragHandler self = this;
                var dragable = GetComponentsInChildren<IDragHandler>();
                foreach (var obj in dragable)
                {
                    if (obj == self) continue;
                    var mono = obj as MonoBehaviour;
                    if (mono && mono != null)
                        mono.enabled = false;
                }
                _blocked = false;
            }
        }



        public override void UpdateDepth(IList<ISelectableItem> items)
        {
            // Only Lists and arrays are sorted in place. Every IList then gets SetDepth by its
            // final order, so after a sort the lowest curve depth receives 0.
            if (items is List<ISelectableItem>)
                ((List<ISelectableItem>)items).Sort(_comparer);
            else if (items is ISelectableItem[])
                Array.Sort((ISelectableItem[])items, _comparer);

            for (var i = 0; i < items.Count; ++i)
                items[i].SetDepth(i);
        }




        public override bool CalcItemVisible(object data, int index, Rect renderRect, bool clipping)
        {
            // Visible when the item's point lies inside a viewport-sized rect centred on the
            // origin; renderRect and clipping are not consulted.
            var rect = new Rect(_viewportSize * -0.5f, _viewportSize);
            var pos = calc_position(index);
            return rect.Contains(pos);
        }








        /// <summary>
        /// Card items carry no row or column.
        /// </summary>
        public override void CalcColumnRow(ISelectableItem item, int index)
        {
        }
    }
}
