/*
 * Base for grid layout behaviours placed beside an IDataPane. Subclasses answer where each item
 * goes, which row and column it takes, whether it is visible and what the content size is. The
 * pane is looked up once in OnEnable, so overrides call base.OnEnable before using it. SetDirty
 * forwards to onLayoutDirty.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

namespace game.ui
{
    [RequireComponent(typeof(IDataPane))]
    public abstract class GridLayoutCore : UIBehaviour
    {
        public UIRendererBase.LayerPolicy layerPolicy;
        public Action onLayoutDirty;

        public abstract void Position(ISelectableItem item);

        public abstract void CalcColumnRow(ISelectableItem item, int index);

        public abstract void CalcContentSize(Rect viewport, bool clipping, ref Vector2 size);

        public abstract bool CalcItemVisible(object data, int index, Rect renderRect, bool clipping);

        public abstract Rect CalcItemPos(int index);

        public IDataPane pane { get; private set; }

        public virtual bool depthSensitive
        {
            get { return false; }
        }

        public virtual bool forceReposition
        {
            get { return false; }
        }

        protected override void OnEnable()
        {
            if (pane == null)
                pane = GetComponent<IDataPane>();
        }

        /// <summary>
        /// The default does nothing; depth-ordering layouts override it.
        /// </summary>
        public virtual void UpdateDepth(IList<ISelectableItem> items)
        {
        }

        public virtual void SetDirty()
        {
            if (onLayoutDirty != null)
                onLayoutDirty();
        }
    }
}
