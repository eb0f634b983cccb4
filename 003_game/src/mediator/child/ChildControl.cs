/*
 * Base for components that own a mediator's child panels. The constructor builds one child
 * mediator per child entry of the panel setting and links each to the owner and to this control.
 * Subclasses then decide how those children are shown, hidden, paused and opened. Children keep
 * the setting's order, so index lookups follow that order, and OnDestroy disposes every child.
 */
using game.mediator.setting;
using pure.database.tree;
using game.mediator.comp;
using game.mediator.enums;

namespace game.mediator.child
{
    /// <summary>
    /// 界面子节点控制
    /// </summary>
    public abstract class ChildControl : MediatorCompCore
    {
        /// <summary>
        /// 节点名
        /// </summary>
        public abstract string name { get; }

        /// <summary>
        /// 打开子节点
        /// </summary>
        public abstract void OpenChild(string name, object arg = null);

        /// <summary>
        /// 打开子节点
        /// </summary>
        public abstract void OpenChild(int index, object arg = null);

        /// <summary>
        /// 子节点
        /// </summary>
        protected MediatorCore[] children { get; }

        /// <summary>
        /// 构造
        /// </summary>
        protected ChildControl(MediatorCore h, PanelCompCore s): base(h, s)
        {
            // A setting with zero children gives an empty array, so the loops and lookups below
            // simply find nothing.
            children = new MediatorCore[s.numChildren];
            for (var i=0; i< s.numChildren; i++)
            {
                var m = MediatorFactory.CreateMediator(MediatorType.Child);
                // The as-cast yields null for a child entry that is not a PanelSetting_Panel, and
                // that value is passed on to SetParent unchanged.
                var ms = s.GetChildAt(i) as PanelSetting_Panel;
                m.SetParent(ms, h, this);
                children[i] = m;
            }
        }

        /// <summary>
        /// 当销毁时
        /// </summary>
        public override void OnDestroy()
        {
            if (children != null)
            {
                for (var i=0; i<children.Length; i++)
                    children[i].Dispose();
            }
        }

        /// <summary>
        /// 获取节点
        /// </summary>
        public MediatorCore GetChildByName(string n)
        {
            for (var i = 0; i < children.Length; i++)
            {
                // Returns the first child whose name equals n, or null when none matches.
                if (children[i].name == n)
                {
                    return children[i];
                }
            }

            return null;
        }

        /// <summary>
        /// 获取节点
        /// </summary>
        public MediatorCore GetChildAt(int idx)
        {
            // An out-of-range index returns null instead of throwing, so callers only need a null
            // check.
            if (idx < 0 || idx >= children.Length)
            {
                return null;
            }
            return children[idx];
        }
        
        
        /// <summary>
        /// 获取在子节点的层级序列号
        /// </summary>
        public int GetTransformIndex(string childName)
        {
            var trans = mediator.transform;
            // Scans children from last to first and stops at the first whose name exists under the
            // owner's transform. It returns the position just after that child. For example, a
            // match at sibling index 3 gives 4. If no child is found, it returns children.Length.
            for (var i = children.Length - 1; i >= 0; i--)
            {
                var find = trans.Find(children[i].name);
                if (find)
                {
                    return find.GetSiblingIndex() + 1;
                }
            }

            return children.Length;
        }
    }
}
