/*
 * Slows time for a set duration while holding an IOLock input lock. The lock is taken in the
 * constructor. Start pushes a TimeScalar entry whose due time comes from SystemTime, then waits
 * the same duration in unscaled frame time before releasing the lock. For example, scale 0.2 with
 * duration 1.5 releases the lock after about 1.5 real seconds.
 */
using game.ai.entity;
using game.scene;
using pure.ticker;
using pure.utils.memory;
using pure.utils.task;
using System.Collections;
using UnityEngine;

namespace game.lua
{
    public class Runner_TimeScale : IControlBlocker
    {
        private readonly float _scale;
        private readonly float _duration;
        private bool _removed;
        public SceneSpecialMode sceneMode => SceneSpecialMode.IOLock;

        internal Runner_TimeScale(float scale, float duration)
        {
            _scale = scale;
            _duration = duration;
            SceneManager.AddLocker(this);
        }
        internal void Start()
        {
            CoroutineTask.StartCoroutine(process());
        }

        IEnumerator process()
        {
            TimeScalar.Add(new TimeScalar() { scalar = _scale, duetime = SystemTime.GetTime() + _duration });
            // The release waits in unscaled time, so the slowdown itself does not stretch the
            // lock.
            var due = Time.unscaledTime + _duration;

            while (true)
            {
                if (Time.unscaledTime > due)
                {
                    break;
                }
                yield return null;
            }
            remove_locker();
        }
        void remove_locker()
        {
            if (_removed)
                return;
            _removed = true;
            SceneManager.RemoveLocker(this);
        }
    }
}
