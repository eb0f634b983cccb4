/*
 * Lets only one component of type T be enabled at a time. Subclasses register their target on
 * enable, and a static SoloList enables the most recently added entry and disables the rest. Lock
 * disables every entry until UnLock restores the newest one, and Lock(int) also drops all but the
 * oldest entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class SoloComponent<T> : MonoBehaviour where T : Behaviour
    {
        /// <summary>
        /// One list exists per constructed type T, because C# static fields belong to each closed
        /// generic type, so all subclasses with the same T share it.
        /// </summary>
        private static readonly SoloList h_list = new SoloList();

        protected abstract T target { get; }

        protected static void Lock() => h_list.LockList();
        protected static void UnLock() => h_list.UnLockList();
        public static void Lock(int leftCount) => h_list.LockList(leftCount);

        protected virtual void OnEnable()
        {
            if (target)
            {
                h_list.Add(target);
            }
        }

        protected virtual void OnDisable()
        {
            if (target)
            {
                // The target is disabled directly, because removing it only makes the list
                // re-enable its new last entry and would leave this one as it was.
                target.enabled = false;
                h_list.Remove(target);
            }
        }

        protected void Registe()
        {
            if (target)
            {
                h_list.Add(target);
            }
        }

        class SoloList
        {
            readonly List<T> _list = new List<T>();

            bool _locked;

            internal void Add(T element)
            {
                // Re-adding an existing element moves it to the end, which makes it the active
                // one.
                if (_list.Contains(element))
                {
                    _list.Remove(element);
                }

                _list.Add(element);
                perform();
            }

            internal void Remove(T element)
            {
                var success = _list.Remove(element);
                if (success)
                {
                    perform();
                }
            }

            void perform()
            {
                set_index(_locked ? -1 : _list.Count - 1);
            }

            /// <summary>
            /// Walks backwards so RemoveAt on destroyed entries does not skip items. Example: with
            /// [A, B, C] and idx 2, C is enabled and A and B are disabled; idx -1 disables all of
            /// them.
            /// </summary>
            void set_index(int idx)
            {
                for (int i = _list.Count - 1; i >= 0; i--)
                {
                    bool toVal = i == idx;
                    var player = _list[i];
                    if (!player)
                    {
                        _list.RemoveAt(i);
                        continue;
                    }

                    if (player.enabled != toVal)
                    {
                        player.enabled = toVal;
                    }
                }
            }

            internal void LockList()
            {
                _locked = true;
                set_index(-1);
            }

            /// <summary>
            /// 删除并锁定（只剩<see cref="left"/>）
            /// </summary>
            internal void LockList(int left)
            {
                LockList();
                if (left < _list.Count)
                {
                    _list.RemoveRange(left, _list.Count - left);
                }
            }

            internal void UnLockList()
            {
                _locked = false;
                perform();
            }
        }
    }
}
