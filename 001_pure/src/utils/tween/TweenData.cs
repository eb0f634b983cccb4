/*
 * Describes one tween in serializable fields and builds it against a Transform or CanvasGroup
 * assigned at runtime. GetTween chooses one kind by flag group in a fixed order: position, scale,
 * rotation, then alpha. It reads the target's current value as the start or end depending on mode,
 * caches that value, and hooks an update callback that writes only the flagged axes back. The
 * complete callbacks can put the cached value back. Listener calls are forwarded to an internal
 * SimpleEvent.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace pure.utils.tween
{
    using calc;


    /// <summary>
    /// 动画数据, 可以直接用脚本编辑, 也可以直接编辑
    /// </summary>
    [System.Serializable]
    [XLua.LuaCallCSharp]
    public class TweenData: pure.utils.events.IEventDispatcher, pure.utils.events.IEventInvoker
    {
        public TweenTargetMode mode;

        [pure.refactor.EnumFlag]
        public TweenParamater parameter = TweenParamater.X | TweenParamater.RotateY | TweenParamater.RotateZ;

        public TweenWrapMode loopType = TweenWrapMode.Loop;

        public Vector3 vector = Vector3.zero;

        public float value;

        public float duration = 0.5f;

        public AnimationCurve curve;

        public EaseType ease;

        public bool offset;

        public bool useLocal;

        public bool useShortestPath;

        public float delay;

        public int loop;

        public bool restoreAsComplete;

        [System.NonSerialized]
        public Transform transform;

        [System.NonSerialized]
        public CanvasGroup canvasGroup;

        private pure.utils.events.SimpleEvent _event = new pure.utils.events.SimpleEvent();

        /// <summary>
        /// Holds the target's value as read by the last GetTween call, for the complete callbacks;
        /// building a second tween from the same data overwrites it.
        /// </summary>
        private Vector3 _cacheVector;

        private float _cacheFloat;

        public TweenCore GetTween()
        {
            TweenCore t = null;

            // Only the first matching group is used: with ScaleX | Alpha the result is a scale
            // tween and Alpha is ignored. Returns null if no group flag is set or the needed
            // target is missing.
            if (is_or(TweenParamater.X, TweenParamater.Y, TweenParamater.Z))
            {
                t = GetPosition();
            }
            else if (is_or(TweenParamater.ScaleX, TweenParamater.ScaleY, TweenParamater.ScaleZ))
            {
                t = this.get_scale();
            }
            else if (is_or(TweenParamater.RotateX, TweenParamater.RotateY, TweenParamater.RotateZ))
            {
                t = this.get_rotate();
            }
            else if (is_or(TweenParamater.Alpha))
            {
                t = this.get_alpha();
            }

            if (t != null)
            {
                // These shared settings are applied the same way to every kind of tween.
                t.SetCurve(curve)
                    .SetEaseType(ease)
                    .SetDelay(delay)
                    .SetLoopType(loopType)
                    .SetLoopCount(loop)
                    .SetDuration(duration)
                    .SetEndRelative(offset);
            }

            return t;
        }


        private TweenCore GetPosition()
        {
            if (!transform)
            {
                return null;
            }
            
            var tween = TweenLite<Vector3>.Obtain();
            var rect = transform as RectTransform;
                
            // A RectTransform is moved through anchoredPosition, and useLocal is not consulted for
            // it.
            if (rect && rect != null)
            {
                var anchored = rect.anchoredPosition;
                if (mode == TweenTargetMode.To)
                {
                    // In To mode the tween runs from the current value to vector; in any other
                    // mode it runs from vector back to the current value. anchoredPosition widens
                    // to a Vector3 with z set to 0.
                    tween.SetStartValue(anchored).SetEndValue(this.vector);
                }
                else
                {
                    tween.SetStartValue(this.vector).SetEndValue(anchored);
                }

                this._cacheVector = anchored;
            }
            else
            {
                var origin = useLocal ? transform.localPosition : transform.position;

                if (mode == TweenTargetMode.To)
                {
                    tween.SetStartValue(origin).SetEndValue(this.vector);
                }
                else
                {
                    tween.SetStartValue(this.vector).SetEndValue(origin);
                }

                this._cacheVector = origin;
            }

            // OnPositionComplete restores the cached position without checking restoreAsComplete,
            // unlike the scale, rotation and alpha completions.
            tween = tween.OnExecute(a=>OnPositionUpdate(a)).OnComplete(OnPositionComplete);

            return tween;
        }

        private void OnPositionUpdate(Vector3 v)
        {
            if (!transform)
            {
                return;
            }

            var rect = transform as RectTransform;

            Vector3 origin;
            
            if (rect && rect != null)
            {
                origin = rect.anchoredPosition;
            }
            else
            {
                origin = useLocal ? transform.localPosition : transform.position;
            }


            // Unflagged axes keep the value read this frame, so other code can still move them.
            if (is_or(TweenParamater.X))
            {
                origin.x = v.x;
            }

            if (is_or(TweenParamater.Y))
            {
                origin.y = v.y;
            }

            if (is_or(TweenParamater.Z))
            {
                origin.z = v.z;
            }
            
            if (rect && rect != null)
            {
                // The Vector3 narrows to a Vector2 here, so the Z flag has no effect on a
                // RectTransform.
                rect.anchoredPosition = origin;
                return;
            }

            if (useLocal)
            {
                transform.localPosition = origin;
                return;
            }

            transform.position = origin;
        }

        private void OnPositionComplete(TweenCore t)
        {
            
            if (!transform)
            {
                return;
            }
            
            var rect = transform as RectTransform;
            if (rect && rect != null)
            {
                rect.anchoredPosition = this._cacheVector;
                return;
            }

            if (useLocal)
            {
                transform.localPosition = _cacheVector;
                return;
            }
            transform.position = _cacheVector;
        }

        private  TweenCore get_scale()
        {
            if (!transform)
            {
                return null;
            }

            var tween = TweenLite<Vector3>.Obtain();

            // Scale always uses localScale, whatever useLocal says.
            var origin = transform.localScale;

            if (mode == TweenTargetMode.To)
            {
                tween.SetStartValue(origin).SetEndValue(this.vector);
            }
            else
            {
                tween.SetStartValue(this.vector).SetEndValue(origin);
            }

            tween = tween.OnExecute(a => on_scale_update(a)).OnComplete(OnScaleComplete);

            this._cacheVector = origin;

            return tween;
        }

        private void on_scale_update(Vector3 v)
        {
            if (!transform)
            {
                return;
            }

            var origin = transform.localScale;

            if (is_or(TweenParamater.ScaleX))
            {
                origin.x = v.x;
            }

            if (is_or(TweenParamater.ScaleY))
            {
                origin.y = v.y;
            }

            if (is_or(TweenParamater.ScaleZ))
            {
                origin.z = v.z;
            }

            transform.localScale = origin;
        }

        private void OnScaleComplete(TweenCore t)
        {
            // Scale, rotation and alpha restore the cached value only when restoreAsComplete is
            // set.
            if (!transform || !this.restoreAsComplete)
            {
                return;
            }

            transform.localScale = this._cacheVector;
        }

        private TweenCore get_rotate()
        {
            if (!transform)
            {
                return null;
            }

            var tween = TweenLite<Vector3>.Obtain();

            var origin = useLocal ? transform.localEulerAngles : transform.eulerAngles;

            if (mode == TweenTargetMode.To)
            {
                tween.SetStartValue(origin).SetEndValue(this.vector);
            }
            else
            {
                tween.SetStartValue(this.vector).SetEndValue(origin);
            }

            // useShortestPath selects EulerInterpolator; otherwise the angles are interpolated as
            // plain Vector3 values.
            Interpolator<Vector3> interpolator = useShortestPath ? EulerInterpolator.instance : Vector3Interpolator.instance;
            tween = tween.OnExecute(a => this.on_rotate_update(a))
                .SetInterpolator(interpolator)
                .OnComplete(this.on_rotate_complete);

            this._cacheVector = origin;

            return tween;
        }

        private void on_rotate_update(Vector3 v)
        {
            if (!transform)
            {
                return;
            }

            // Euler angles are read back each frame, and only the flagged components are replaced.
            var origin = useLocal ? transform.localEulerAngles : transform.eulerAngles;

            if (is_or(TweenParamater.RotateX))
            {
                origin.x = v.x;
            }

            if (is_or(TweenParamater.RotateY))
            {
                origin.y = v.y;
            }

            if (is_or(TweenParamater.RotateZ))
            {
                origin.z = v.z;
            }

            if (useLocal)
            {
                transform.localEulerAngles = origin;
                return;
            }

            transform.eulerAngles = origin;
        }

        private void on_rotate_complete(TweenCore t)
        {
            if (!transform || !this.restoreAsComplete)
            {
                return;
            }

            if (useLocal)
            {
                transform.localEulerAngles = _cacheVector;
                return;
            }

            transform.eulerAngles = _cacheVector;
        }

        //透明度相关


        private TweenCore get_alpha()
        {
            if (!canvasGroup)
            {
                return null;
            }

            var tween = TweenLite<float>.Obtain();

            if (mode == TweenTargetMode.To)
            {
                // Alpha uses value, not vector, as the fixed end of the tween.
                tween.SetStartValue(canvasGroup.alpha).SetEndValue(this.value);
            }
            else
            {
                tween.SetStartValue(this.value).SetEndValue(canvasGroup.alpha);
            }

            tween = tween.OnExecute(a=>on_alpha_update(a)).OnComplete(on_alpha_complete);

            // Caches the alpha read before the tween runs, which is restored on completion if
            // restoreAsComplete is set.
            this._cacheFloat = canvasGroup.alpha;

            return tween;
        }

        private void on_alpha_update(float a)
        {
            if (canvasGroup)
            {
                canvasGroup.alpha = a;
            }
        }

        private void on_alpha_complete(TweenCore t)
        {
            if (canvasGroup && this.restoreAsComplete)
            {
                canvasGroup.alpha = _cacheFloat;
            }
        }


        /// <summary>
        /// True only when every given flag is set in parameter; with no arguments it returns true.
        /// </summary>
        private bool is_and(params TweenParamater[] arg)
        {
            for (int i = 0, max = arg.Length; i < max; ++i)
            {
                if ((parameter & arg[i]) == TweenParamater.None)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when any of the given flags is set; with no arguments it returns false.
        /// </summary>
        private bool is_or(params TweenParamater[] arg)
        {
            for (int i = 0, max = arg.Length; i < max; ++i)
            {
                if ((parameter & arg[i]) != TweenParamater.None)
                {
                    return true;
                }
            }

            return false;
        }

        public void AddListener(System.Action action)
        {
            // Listener calls go straight to the private SimpleEvent.
            this._event.AddListener(action);
        }

        public void RemoveListener(System.Action action)
        {
            this._event.RemoveListener(action);
        }

        public void RemoveAllListeners()
        {
            this._event.RemoveAllListeners();
        }
    }
}
