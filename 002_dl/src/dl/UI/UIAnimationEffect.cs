/*
 * Moves a UI object in world space from where it stands to a stored target, with x and y following
 * an AnimationCurve and z left unchanged. The target comes from SetValue(object), or from _game's
 * position when the object is enabled without one. The move runs as a coroutine started by the
 * string "Move", so every StopCoroutine("Move") here can cancel it. After an optional entry delay
 * the object moves, then listeners get the GameObject name and the UnityEvent runs. After an
 * optional end delay the object deactivates itself.
 */
using UnityEngine.Events;
using pure.ui;
using pure.utils.events;
using pure.utils.debug;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using XLua;

namespace dl.UI
{
    /// <summary>
    /// 移动的动画
    /// </summary>
    public class UIAnimationEffect : UIBehaviour,IEventDispatcher<string>, IEventInvoker, pure.ui.ILuaEvent, IUIElement, IValueField<object>, IValueField<bool>
    {      
        /// <summary>
        /// 目标坐标
        /// </summary>
        public Vector3 _target;
        /// <summary>
        /// 要跟随的目标相对坐标
        /// </summary>
        public Transform _game;

        /// <summary>
        /// 进场动画   后隐藏
        /// </summary>
        public float _waitTime = 0;
        
        /// <summary>
        /// 结束动画 隐藏
        /// </summary>
        public float _endWaitTime = 0;
        /// <summary>
        /// 移动曲线
        /// </summary>
        public AnimationCurve _animationCurve;
        /// <summary>
        /// 移动完成后的回调
        /// </summary>
        public UnityEvent _unityEvents;
        /// <summary>
        /// 自动移动
        /// </summary>
        public bool _awakePlay = true;
        //监听事件
        private SimpleEvent<string> _events = new SimpleEvent<string>();
        /// <summary>
        /// Vector3.zero counts as "no target" in SetValue(bool) and OnEnable, so a target at the
        /// world origin is treated as unset. The value is kept across disable and enable, so a
        /// later enable reuses it instead of reading _game again.
        /// </summary>
        private Vector3 targetPos; //目标坐标
        /// <summary>
        /// Set true only after the entry delay and back to false just before listeners are
        /// notified; IValueField&lt;bool&gt;.GetValue reports it.
        /// </summary>
        private bool move = false; //正在移动

        /// <summary>
        /// 清除所有监听
        /// </summary>
        public void RemoveAllListeners()
        {
            // Stopping by name works because the coroutine is always started with the same string.
            StopCoroutine("Move");
            _events.RemoveAllListeners();
            _events.Invoke(this.name);
        }
        /// <summary>
        /// 添加监听
        /// </summary>
        /// <param name="action"></param>
        public void AddListener(System.Action<string> action)
        {
            _events.AddListener(action);
        }
        /// <summary>
        /// 添加监听
        /// </summary>
        /// <param name="call"></param>
        public void AddListener(LuaFunction call)
        {
            _events.AddListener(call.Cast<System.Action<string>>());
        }
        /// <summary>
        ///  移除监听
        /// </summary>
        /// <param name="call"></param>
        public void RemoveListener(LuaFunction call)
        {
            _events.RemoveListener(call.Cast<System.Action<string>>());
        }
        /// <summary>
        /// 移除监听
        /// </summary>
        /// <param name="action"></param>
        public void RemoveListener(System.Action<string> action)
        {
            _events.RemoveListener(action);
        }

        /// <summary>
        /// UI移动的动画
        /// </summary>
        /// <returns></returns>
        IEnumerator Move()
        {
            // The entry delay runs before move is set, so GetValue reports false during _waitTime.
            yield return new WaitForSeconds(_waitTime);//等待进场

            move = true;
            // The start point is captured once, and each frame's position is computed from it
            // rather than from the previous frame.
            Vector3 init = transform.position;
            float offsetX = targetPos.x - init.x;
            float offsetY = targetPos.y - init.y;

            float elapsed = 0;
            // With an empty curve the object does not move, and control goes straight to the
            // notifications.
            if (_animationCurve.length != 0)
            {
                // The run lasts until the time of the last key: with keys at 0 and 1.5, the loop
                // continues while elapsed is at most 1.5.
                var endtime = _animationCurve.keys[_animationCurve.length - 1].time;
                while (elapsed <= endtime)
                {
                    // Each axis is the full offset scaled by the curve value. With init.x 0,
                    // target.x 200 and a curve value of 0.25, x is 50; values above 1 carry it
                    // past the target.
                    var x = offsetX * _animationCurve.Evaluate(elapsed);
                    var y = offsetY * _animationCurve.Evaluate(elapsed);
                    transform.position = new Vector3(init.x + x, init.y + y, transform.position.z);
                    // Advances once per fixed-update wait, adding Time.deltaTime to elapsed after
                    // each wait.
                    yield return new WaitForFixedUpdate();
                    elapsed += Time.deltaTime;
                }
            }
            yield return 0;
            move = false;
            // Both notifications fire even when the curve was empty and nothing moved.
            _events.Invoke(name);
            _unityEvents.Invoke();
            yield return new WaitForSeconds(_endWaitTime);//等待结束
            // Deactivating runs OnDisable; if _awakePlay is set, a later enable moves again from
            // the current position to the kept target.
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// 立刻执行时使用
        /// </summary>
        /// <param name="val"></param>
        public void SetValue(bool val)
        {
            // A zero target logs an error and returns even when val is false, so in that case
            // nothing is stopped.
            if (targetPos == Vector3.zero)
            {
                GlobalLogger.Error("UIAnimationEffect: No target set");
                return;
            }            
            if (val && targetPos != Vector3.zero)
                StartCoroutine("Move");
            else
            {
                StopCoroutine("Move");
                move = false;
            }
        }
        /// <summary>
        /// 返回是否正在移动中
        /// </summary>
        /// <returns></returns>
        bool IValueField<bool>.GetValue()
        {
            return move;
        }
        /// <summary>
        /// 先设置终点位置  然后要设置移动完成后的回调
        /// </summary>
        /// <param name="val"></param>
        public void SetValue(object val)
        {
            // Only a Transform is accepted, and any other type throws InvalidCastException. Its
            // position is copied here, so later motion of that Transform is not followed.
            var target = (Transform)val;
            targetPos = target.position;
        }

        /// <summary>
        /// 获取终点位置
        /// </summary>
        /// <returns></returns>
        object IValueField<object>.GetValue()
        {
            // Returns the target as a boxed Vector3, which is Vector3.zero when none has been set.
            return targetPos;
        }
        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            StopCoroutine("Move");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clears listeners so none outlive the destroyed object.
            RemoveAllListeners();
        }
        protected override void OnEnable()
        {
            base.OnEnable();
            // A target given through SetValue(object) before enabling takes priority over _game.
            if (targetPos == Vector3.zero)
            {
                if (_game)
                {
                    targetPos = _game.transform.position;
                }
                else
                {
                    // Without any target the auto-play is skipped.
                    GlobalLogger.Error("UIAnimationEffect: No Vector3 Canvas Interpolation");
                    return;
                }

            }
            // With _awakePlay off, the move waits for SetValue(true).
            if(_awakePlay)
                StartCoroutine("Move");
        }

        /// <summary>
        /// Explicit interface members forward to Unity's own name and transform.
        /// </summary>
        string IUIElement.name => base.name;
        Transform IUIElement.transform => base.transform;
    }
}
