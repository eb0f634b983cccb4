/*
 * Manually switched group. Showing the owner shows no child. A child appears only when OpenChild
 * selects it by index or by name, which first hides every other child. Hiding the owner hides all
 * children, and pause and resume reach every child. Visibility changes reach only the children
 * that are currently active.
 */
using game.mediator.setting;
using game.mediator.comp;
using game.mediator.enums;

namespace game.mediator.child
{
    /// <summary>
    /// 手动切换的Group
    /// </summary>
    public class ChildManual : ChildControl
    {
        internal const string NAME = "child_manual";
        public override string name { get { return NAME; } }

        /// <summary>
        /// 构造
        /// </summary>
        public ChildManual(MediatorCore h, PanelSetting_Container s) : base(h, s)
        {

        }

        #region 公开函数

        /// <summary>
        /// 显示时
        /// </summary>
        public override void OnShow(object obj, object position, ShowHidePhase phase)
        {
        }

        /// <summary>
        /// 隐藏时
        /// </summary>
        public override void OnHide(object obj, ShowHidePhase phase)
        {
            // Only hidePhase is acted on; other phases leave the children untouched.
            if (phase != hidePhase)
                return;

            for (var i = 0; i < children.Length; i++)
            {
                children[i].Hide(obj);
            }
        }

        /// <summary>
        /// 初始化时
        /// </summary>
        public override void OnInit()
        {
            
        }

        /// <summary>
        /// 暂停时
        /// </summary>
        public override void OnPause()
        {
            for (var i = 0; i < children.Length; i++)
            {
                children[i].Pause();
            }
        }

        /// <summary>
        /// 继续时
        /// </summary>
        public override void OnResume()
        {
            for (var i = 0; i < children.Length; i++)
            {
                children[i].Resume();
            }
        }

        /// <summary>
        /// 打开子节点
        /// </summary>
        public override void OpenChild(int index, object obj = null)
        {
            // With three children and index 1, children 0 and 2 get Hide(null), and then child 1
            // is shown with obj. An index outside 0..Length-1 matches nothing, so every child is
            // hidden and none is shown.
            MediatorCore current = null;
            for (var i = 0; i < children.Length; i++)
            {
                if (i != index)
                {
                    children[i].Hide(null);
                }
                else
                {
                    current = children[i];
                }
            }
            // Show runs after the loop, so the other children are already hidden when the chosen
            // one appears.
            if (current != null)
            {
                current.Show(obj, null);
            }

        }

        /// <summary>
        /// 可见性变化时
        /// </summary>
        public override void OnVisibleChange(bool val)
        {
            for (var i = 0; i < children.Length; i++)
            {
                var child = children[i];
                // Inactive children are skipped, so hidden children receive no visibility
                // callback.
                if (child.active)
                {
                    child.InvokeVisibleChange(val);
                }
            }
        }

        /// <summary>
        /// 打开子节点
        /// </summary>
        public override void OpenChild(string index, object obj = null)
        {
            // Same switch as the index overload, but it matches on the child's name. A name that
            // matches nothing hides every child and shows none.
            MediatorCore current = null;
            for (var i = 0; i < children.Length; i++)
            {
                if (children[i].name != index)
                {
                    children[i].Hide(null);
                }
                else
                {
                    current = children[i];
                }
            }
            if (current != null)
            {
                current.Show(obj, null);
            }
        }

        #endregion
    }
}
