/*
 * Keeps the child panels as a navigation stack. A child shown from anywhere is pushed on top and
 * the one below is paused. Hiding the top child pops it and resumes the next. Showing a child
 * already in the stack hides everything above it. The stack follows the children through a
 * listener added in OnShow and removed in OnHide. An optional clickable named by the setting, and
 * TryReturn, step back one level. With closeAsStackEmpty the owner hides itself once the last
 * child pops; otherwise the back button is visible only while more than one child is stacked.
 */
using System.Collections.Generic;
using pure.utils.debug;
using pure.utils.events;
using pure.utils.memory;
using UnityEngine;
using pure.ui;
using game.mediator.setting;
using game.mediator.comp;
using game.mediator.enums;

namespace game.mediator.child
{
    /// <summary>
    /// 栈型子节点
    /// </summary>
    public class ChildStack : ChildControl
    {
        IUIClickable _backer;
        private readonly bool _closeAsStackEmpty;
        private readonly bool _autoOpenFirstChild;
        public override string name { get; }
        /// <summary>
        /// The bottom holds the first child opened and the top holds the one on screen.
        /// </summary>
        private Stack<MediatorCore> _stack = new Stack<MediatorCore>();

        public ChildStack(MediatorCore h, PanelSetting_ChildStack s) : base(h, s)
        {
            _closeAsStackEmpty = s.closeAsStackEmpty;
            _autoOpenFirstChild = s.autoOpenFirstChild;
            if (!string.IsNullOrEmpty(s.control))
            {
                _backer = h.GetUI<IUIClickable>(s.control);
                if (_backer == null)
                {
                    GlobalLogger.Error($"IUIClickable {s.control} not found in {h}");
                    return;
                }
                _backer.AddListener(on_click);
            }
            // Reached only when the clickable was found or no control was named; name is then the
            // control string, which may be empty.
            name = s.control;
        }

        private void on_click(string m)
        {
            // Without closeAsStackEmpty, going back needs at least two entries, so the bottom
            // child stays. With it, the single remaining child may be hidden, and hide_child then
            // hides the owner.
            if ((!_closeAsStackEmpty && _stack.Count <= 1) || _stack.Count == 0)
            {
                return;
            }
            // on_click does not pop. The stack shrinks only in hide_child, which is reached
            // through the child's OnHide event.
            _stack.Peek().Hide();
            update_backbutton();
        }

        void on_child_show_hide(int t, MediatorCore child)
        {
            // Event types other than OnShow and OnHide are ignored.
            var type = (MediatorEventType) t;
            switch (type)
            {
                case MediatorEventType.OnShow:
                    show_child(child);
                    break;
                case MediatorEventType.OnHide:
                    hide_child(child);
                    break;
            }
        }

        #region 公开函数

        void show_child(MediatorCore child)
        {
            // Example: with stack A,B,C and C on top, showing B pops and hides C, then resumes B.
            if (_stack.Contains(child))
            {
                while (_stack.Count > 0)
                {
                    //为了显示正确的返回按钮状态，不能用PopHideFunctions函数
                    if (_stack.Peek() != child)
                    {
                        _stack.Pop().Hide();
                    }
                    else
                    {
                        break;
                    }
                }
                child.Resume();
            }
            else
            {
                // A new child pauses the current top before being pushed above it.
                if (_stack.Count > 0)
                {
                    _stack.Peek().Pause();
                }

                _stack.Push(child);
            }

            update_backbutton();
        }

        void hide_child(MediatorCore child)
        {
            // Only the top child may leave the stack. Hiding any other child logs an error and
            // leaves the stack unchanged.
            if (_stack.Peek() == child)
            {
                _stack.Pop();
                if (_stack.Count > 0)
                {
                    _stack.Peek().Resume();
                }
                else
                {
                    // Popping the last entry hides the owner only when closeAsStackEmpty is set.
                    if (_closeAsStackEmpty)
                    {
                        mediator.Hide();
                    }
                }
            }
            else
            {
                GlobalLogger.Error(string.Format("Mediator Stack: {0} is not a top one ", child));
            }
        }
        
        void update_backbutton()
        {
            // With closeAsStackEmpty set, the back button's active state is never touched here.
            if (_closeAsStackEmpty)
            {
                return;
            }
            var b = _backer as MonoBehaviour;
            // Returns when the clickable is not a MonoBehaviour or its Unity object has been
            // destroyed.
            if (!b || b == null)
                return;

            // The button shows only with two or more entries; a single entry hides it.
            GameObjectUtils.SetActive(b.gameObject, _stack.Count > 1);
        }

        public override void OnShow(object obj, object position, ShowHidePhase phase)
        {
            if (showPhase != phase)
                return;

            //第一个肯定最先打开 所以用Push到栈底
            if (_autoOpenFirstChild)
            {
                // Child 0 is shown and pushed before the listeners are attached, so its show event
                // does not reach show_child and push it a second time.
                if (children.Length > 0)
                {
                    children[0].Show(obj);
                    _stack.Push(children[0]);
                }
            }
            update_backbutton();

            // Listeners are attached on every show and removed on hide, so stacking is tracked
            // only while the owner is shown.
            for (var i = 0; i < children.Length; i++)
            {
                children[i].AddListener(on_child_show_hide);
            }
        }

        public override void OnHide(object obj, ShowHidePhase phase)
        {
            if (phase != hidePhase)
                return;

            // Listeners are removed first, so popping and hiding each child below does not run
            // hide_child against the stack being emptied.
            for (var i = 0; i < children.Length; i++)
            {
                children[i].RemoveListener(on_child_show_hide);
            }
            while (_stack.Count > 0)
            {
                _stack.Pop().Hide();
            }
            
            
        }
        
        /// <summary>
        /// Pause and resume affect only the top child; the ones below are already paused.
        /// </summary>
        public override void OnPause()
        {
            if (_stack.Count > 0)
            {
                _stack.Peek().Pause();
            }
        }
        
        public override void OnResume()
        {
            if (_stack.Count > 0)
            {
                _stack.Peek().Resume();
            }
        }

        public override void OnInit()
        {
            
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            if (_backer != null)
            {
                // Clears every listener on the clickable, not just on_click.
                _backer.RemoveAllListeners();
            }

            _backer = null;
        }

        public override void OpenChild(string n, object arg = null)
        {
            // Shows every child with a matching name; pushing happens through each child's show
            // event.
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i].name == n)
                {
                    children[i].Show(arg);
                }
            }
        }

        public override void OpenChild(int index, object arg = null)
        {
            // An out-of-range index is ignored.
            if (index < 0 || index >= children.Length)
            {
                return;
            }
            children[index].Show(arg);
        }

        public override bool TryReturn()
        {
            // Example: with closeAsStackEmpty and one entry, it returns false. With three entries,
            // it hides the top and returns true. With zero or one entry and the flag off, it
            // returns false.
            if (_closeAsStackEmpty && _stack.Count <= 1)
            {
                return false;
            }
            var ret = _stack.Count > 1;
            if (ret)
            {
                _stack.Peek().Hide();
            }

            return ret;
        }

        #endregion
    }
}
