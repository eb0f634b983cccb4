/*
 * Group control that forwards lifecycle events to all child mediators at once. Showing the owner
 * shows every child with the same argument and position, and hiding hides them all. Pause, resume
 * and visibility changes also reach every child. Both OpenChild overloads do nothing, so a single
 * child cannot be opened on request, and initialisation needs no work.
 */
using game.mediator.setting;
using game.mediator.comp;
using game.mediator.enums;

namespace game.mediator.child
{
    /// <summary>
    /// 组
    /// </summary>
    public class ChildGroup : ChildControl
    {
        const string NAME = "child_group";
        public override string name { get { return NAME; } }

        public ChildGroup(MediatorCore h, PanelSetting_Container s) : base(h, s)
        {

        }

        #region 公开函数

        /// <summary>
        /// 显示
        /// </summary>
        public override void OnShow(object obj, object position, ShowHidePhase phase)
        {
            // Calls for any phase other than showPhase are ignored, so children are shown only in
            // that phase.
            if (phase != showPhase)
                return;
            for (var i = 0; i < children.Length; i++)
            {
                children[i].Show(obj, position);
            }
        }

        /// <summary>
        /// 隐藏
        /// </summary>
        public override void OnHide(object obj, ShowHidePhase phase)
        {
            // As with showing, children are hidden only in hidePhase; calls for other phases
            // return at once.
            if (phase != hidePhase)
                return;
            for (var i = 0; i < children.Length; i++)
            {
                children[i].Hide(obj);
            }
        }

        public override void OnPause()
        {
            for (var i = 0; i < children.Length; i++)
            {
                children[i].Pause();
            }
        }
        
        public override void OnResume()
        {
            for (var i = 0; i < children.Length; i++)
            {
                children[i].Resume();
            }
        }

        public override void OnVisibleChange(bool val)
        {
            for (var i = 0; i < children.Length; i++)
            {
                children[i].InvokeVisibleChange(val);
            }
        }

        public override void OnInit()
        {
            
        }

        public override void OpenChild(string n, object arg = null)
        {
            
        }

        public override void OpenChild(int index, object arg = null)
        {
            
        }

        #endregion
    }
}
