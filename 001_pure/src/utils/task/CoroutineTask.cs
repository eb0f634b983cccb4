/*
 * Runs IEnumerator-based coroutines from a static list that the host must advance by calling
 * Update each frame. Update steps every live task once, then runs actions that other threads
 * queued through BackMainThread. A task ends when its enumerator finishes, when Cancel or
 * StopCoroutine flags it, or when its required owner is destroyed. Finished tasks are pruned
 * before and after each pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pure.utils.memory;
using UnityEngine;

namespace pure.utils.task
{
    public class CoroutineTask
    {
        private UnityEngine.Object _owner;
        /// <summary>
        /// Set once at start from the owner's Unity bool conversion, so a task started with no
        /// owner never expires because of its owner.
        /// </summary>
        private bool _requireOwner;
        private IEnumerator _process;
        private LifeMode _life;
        private bool _done;

        /// <summary>
        /// Shared by every task. Tasks started from inside a running coroutine are appended during
        /// the loop in update_task, and because that loop rereads Count they are also stepped in
        /// the same pass.
        /// </summary>
        private static readonly List<CoroutineTask> s_tasks = new List<CoroutineTask>();

        /// <summary>
        /// Unity's Object bool is false once the object is destroyed, so this is true only for an
        /// owned task whose owner is gone.
        /// </summary>
        private bool isInvalid()
        {
            return _requireOwner && !_owner;
        }

        private void update()
        {
            if (_done)
            {
                return;
            }

            if (isInvalid())
            {
                _done = true;
                return;
            }

            try
            {
                if (_process != null && !_process.MoveNext())
                {
                    _process = null;
                    _done = true;
                }
            }
            catch
            {
                // Marked done before rethrowing so the failed enumerator is pruned and never
                // stepped again.
                _done = true;
                throw;
            }
        }

        public void Cancel()
        {
            _done = true;
        }

        /// <summary>
        /// While a pass is running, StopCoroutine only sets flags, so the list does not shift under
        /// the loop index.
        /// </summary>
        private static bool updating;

        private static bool delete_predict(CoroutineTask t)
        {
            return t._done;
        }

        public static void Update()
        {
            update_task();
            call_back_main();
        }

        private static void update_task()
        {
            updating = true;
            s_tasks.RemoveAll(delete_predict);
            for (int i = 0; i < s_tasks.Count; i++)
            {
                s_tasks[i].update();
            }

            s_tasks.RemoveAll(delete_predict);
            updating = false;
        }

        /// <summary>
        /// Flags every task with a matching life mode. When called from inside a pass, removal
        /// waits for the prune at the end of update_task.
        /// </summary>
        public static void StopCoroutine(LifeMode life)
        {
            for (int i = 0; i < s_tasks.Count; i++)
            {
                if (s_tasks[i]._life == life) { s_tasks[i]._done = true; }
            }

            if (!updating) { s_tasks.RemoveAll(delete_predict); }
        }

        public static CoroutineTask StartCoroutine(IEnumerator run)
        {
            return StartCoroutine(null, run, LifeMode.LongLife);
        }

        public static CoroutineTask StartCoroutine(UnityEngine.Object owner, IEnumerator run)
        {
            return StartCoroutine(owner, run, LifeMode.LongLife);
        }

        public static CoroutineTask StartCoroutine(IEnumerator run, LifeMode mode)
        {
            return StartCoroutine(null, run, mode);
        }

        public static CoroutineTask StartCoroutine(UnityEngine.Object owner, IEnumerator run, LifeMode mode)
        {
            var t = new CoroutineTask() { _process = run, _owner = owner, _requireOwner = owner, _life = mode };
            t.update();
            // The first step runs immediately. A coroutine that finishes on it, such as Delay(0),
            // is never registered and returns null, so callers must handle a null result.
            if (t._done) { return null; }

            s_tasks.Add(t);
            return t;
        }

        /// <summary>
        /// Uses unscaled time, so a time scale of 0 does not stall it. It yields null each frame
        /// until duration seconds have passed.
        /// </summary>
        public static IEnumerator Delay(float duration)
        {
            float t = Time.unscaledTime;
            while (Time.unscaledTime - t < duration) { yield return null; }
        }

        private static readonly object main_thread_lock = new object();
        private static Action s_main_cb;

        /// <summary>
        /// May be called from any thread. Actions are combined into one delegate under the lock.
        /// </summary>
        public static void BackMainThread(Action a)
        {
            lock (main_thread_lock) { s_main_cb += a; }
        }

        private static void call_back_main()
        {
            Action t;
            lock (main_thread_lock)
            {
                // The queue is swapped out under the lock and invoked outside it. An action that
                // queues another therefore runs on the next Update, not in this one.
                t = s_main_cb;
                s_main_cb = null;
            }

            if (t != null) { t(); }
        }
    }
}
