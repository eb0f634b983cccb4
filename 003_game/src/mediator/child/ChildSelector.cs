/*
 * Ties the children to an ISelectableContainer found under the setting's control name. The
 * container's selected index decides which single child is visible. Only that child, held in
 * _current, receives show, hide, pause, resume and visibility calls. The selection can change from
 * the container's own listener or from OpenChild and the selectedIndex setter, which set the
 * container's index and then refresh the view. If the container is missing, an error is logged,
 * name stays unset, no listener is added and the view is never switched.
 */
using pure.utils.debug;
using pure.ui;
using game.mediator.setting;
using game.mediator.comp;
using game.mediator.enums;

namespace game.mediator.child
{
    /// <summary>
    /// 多子节点
    /// </summary>
    public class ChildSelector : ChildControl
    {
        /// <summary>
        /// The name is the setting's control name rather than a fixed constant.
        /// </summary>
        public override string name { get; }
        ISelectableContainer _tab;
        MediatorCore _current;

        /// <summary>
        /// 选择
        /// </summary>
        public int selectedIndex
        {
            set { set_index(value); }
            get { return _tab.selectedIndex; }
        }

        /// <summary>
        /// Fallback child index used whenever the container reports a negative selection.
        /// </summary>
        private readonly int _start;

        public ChildSelector(MediatorCore h, PanelSetting_ChildSelect s) : base(h, s)
        {
            _tab = h.GetUI<ISelectableContainer>(s.control);
            _start = s.start;
            if (_tab == null)
            {
                GlobalLogger.Error($"SelectableContainer {s.control} not found in {h}");
                return;
            }

            name = s.control;
            _tab.AddListener(on_select_change);
        }

        /// <summary>
        /// A selection made on the container refreshes the view without an argument, so the newly
        /// shown child receives null.
        /// </summary>
        private void on_select_change(string n)
        {
            index_view(null);
        }

        #region 公开函数

        public override void OnShow(object obj, object position, ShowHidePhase phase)
        {
            if (showPhase != phase)
                return;

            // Shows whichever child the container currently selects, passing the owner's argument
            // along.
            index_view(obj);
        }

        public override void OnHide(object obj, ShowHidePhase phase)
        {
            if (phase != hidePhase)
                return;

            if (_current != null)
            {
                _current.Hide(obj);
            }

            // Clearing _current makes the next show treat the selected child as new and call Show
            // on it.
            _current = null;
        }

        public override void OnInit()
        {
        }

        public override void OnPause()
        {
            if (_current != null)
            {
                _current.Pause();
            }
        }
        
        public override void OnResume()
        {
            if (_current != null)
            {
                _current.Resume();
            }
        }

        public override void OnDestroy()
        {
            // The base call disposes the children before the listener is detached from the
            // container.
            base.OnDestroy();
            if (_tab != null)
            {
                _tab.RemoveListener(on_select_change);
            }
        }

        public override void OpenChild(string n, object arg = null)
        {
            // Uses the index of the first child whose name matches. An unknown name changes
            // nothing.
            for (var i = 0; i < children.Length; i++)
            {
                if (children[i].name == n)
                {
                    set_index(i, arg);
                    return;
                }
            }
        }

        public override void OnVisibleChange(bool val)
        {
            if (_current != null)
            {
                _current.InvokeVisibleChange(val);
            }
        }

        public override void OpenChild(int index, object arg = null)
        {
            set_index(index, arg);
        }

        void set_index(int index, object arg = null)
        {
            // Works only when the index differs from the container's current one. Selecting the
            // same index again neither refreshes the view nor passes arg on.
            if (_tab != null && _tab.selectedIndex != index)
            {
                _tab.selectedIndex = index;
                index_view(arg);
            }
        }

        void index_view(object obj)
        {
            if (_tab == null)
            {
                return;
            }

            // Example: a selection of -1 with _start 2 picks child 2. An index out of range makes
            // GetChildAt return null, so the current child is hidden and nothing is shown.
            var index = _tab.selectedIndex;
            if (index < 0)
            {
                index = _start;
            }
            var newVal = GetChildAt(index);

            // When the same child is selected again, it is shown again with the new argument
            // instead of being hidden and re-shown.
            if (_current == newVal)
            {
                if (_current != null)
                {
                    _current.Show(obj, null);
                }

                return;
            }

            if (_current != null)
            {
                // The previous child is hidden before the new one is shown.
                _current.Hide();
            }

            _current = newVal;
            if (_current != null)
            {
                _current.Show(obj, null);
            }
        }

        public MediatorCore GetCurrent()
        {
            return _current;
        }

        #endregion
    }
}
