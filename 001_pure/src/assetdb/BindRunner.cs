/*
 * Keeps a static list of pending actions, each tagged with BindMethod flags. A BindRunner created
 * with a flag mask runs every pending action whose flags share a bit with that mask. Bind runs
 * them inline; BindAsync runs them through ThreadSystem and polls them from a coroutine. Both then
 * purge finished actions and set the list to null once it is empty. Each action runs at most once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pure.utils.task;

namespace pure.assetdb
{
    public class BindRunner
    {
        public  static  void    Add(BindMethod method, Action act)
        {
            // The list is recreated here because purge sets it to null when it empties.
            if (bindes == null) bindes = new List<Binder>();
            bindes.Add(new Binder(method, act));
        }

        private static List<Binder> bindes = new List<Binder>();

        private class Binder
        {
            private Action _action;

            internal bool isDone { get; private set;  }

            internal BindMethod method { get; }

            internal Binder(BindMethod m, Action a)
            {
                method = m;
                _action = a;
            }
            
            /// <summary>
            /// The action is dropped after running, so a repeated Run does not invoke it again.
            /// isDone is still set on every call.
            /// </summary>
            internal void Run()
            {
                if (_action != null)
                {
                    _action();
                    _action = null;
                }
                isDone = true;
            }
        }

        public static Action    machineBind;
        public static Action    treeBind;
        public static Action    propertyBind;
        public static Action    luaBind;
        public         BindMethod method;

        public BindRunner(BindMethod m) { method = m; }

        public bool isDone { get; private set; }

        private static void purge()
        {
            // Iterates backwards so that RemoveAt does not shift entries the loop has yet to
            // visit.
            var cnt = bindes.Count;
            while (--cnt >= 0)
            {
                if (bindes[cnt].isDone)
                {
                    bindes.RemoveAt(cnt);
                }
            }

            if (bindes.Count == 0)
            {
                bindes = null;
            }
        }

        public void Bind()
        {
            if (bindes == null)
            {
                isDone = true;
                return;
            }

            for (var i = 0; i < bindes.Count; i++)
            {
                var binder = bindes[i];
                // An action runs when it shares any bit with the runner's method. With flags 0b011
                // on the action and 0b010 on the runner, it runs; with 0b100 on the action, it is
                // skipped.
                if (0 != (binder.method & method))
                {
                    binder.Run();
                }
            }

            purge();

            isDone = true;
        }

        public IEnumerator BindAsync()
        {
            if (bindes == null)
            {
                isDone = true;
                yield break;
            }

            // Matching binders are copied into a local list, and only those binders are polled
            // below.
            var tasks = new List<Binder>();
            for (var i = 0; i < bindes.Count; i++)
            {
                var binder = bindes[i];
                if (0 != (binder.method & method))
                {
                    tasks.Add(binder);
                }
            }

            for (var i = 0; i < tasks.Count; i++)
            {
                ThreadSystem.Run(tasks[i].Run);
            }

            // Yields null between polls until each dispatched task reports isDone. Only then are
            // finished entries purged.
            while (true)
            {
                var allDone = true;
                for (int i = 0, count = tasks.Count; i < count; i++)
                {
                    if (tasks[i].isDone == false) allDone = false;
                }

                if (allDone) break;
                yield return null;
            }

            purge();

            isDone = true;
        }
    }
}
