/*
 * Places items at rectangles taken from hand-placed marker objects or from a template's
 * GridHandMarkSource_Dll, gathered once on the first enable. The item index selects the rectangle.
 * The content size is the union of the marker rectangles, or the template's stored size. Rows and
 * columns are not assigned.
 */
using pure.utils.memory;
using pure.utils.debug;

using System;
using System.Collections.Generic;

using UnityEngine;

using Object = UnityEngine.Object;

namespace game.ui
{
    public abstract class GridLayoutHandMark_Dll : GridLayoutCore
    {
        public enum SourceType
        {
            PositionList,
            Template
        }

        public SourceType source;
        public GameObject[] positioinMarks = new GameObject[0];
        public GameObject template;
        public Vector2 templateOffset;



        #region cache



        Rect[] _positionList = new Rect[0];
        Rect _contentSize;

        #endregion


        /// <summary>
        /// Out-of-range indices fall back to the first rectangle, and an empty list gives
        /// Rect.zero.
        /// </summary>
        static Rect CalcItemPosition(int index, IList<Rect> positionList)
        {
            if (index >= 0 && index < positionList.Count)
                return positionList[index];
            if (positionList.Count > 0)
                return positionList[0];
            return Rect.zero;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            collect_position();
        }

        public override void Position(ISelectableItem item)
        {
            var rect = CalcItemPosition(item.index, _positionList);
            item.MoveTo(rect.position);
        }

        public override void CalcColumnRow(ISelectableItem item, int index)
        {
        }

        public override void CalcContentSize(Rect v, bool c, ref Vector2 size)
        {
            size = _contentSize.size;
        }

        public override bool CalcItemVisible(object data, int index, Rect renderRect, bool clipping)
        {
            if (index < 0)
                return false;
            if (!clipping)
                return true;

            var chk = CalcItemPosition(index, _positionList);
            chk.y *= -1;
            return renderRect.Overlaps(chk);
        }

        public override Rect CalcItemPos(int index)
        {
            return CalcItemPosition(index, _positionList);
        }

        bool _collected;

        void collect_position()
        {
            if (_collected)
                return;
            // Set before any work, so a failure in copy_template is not retried on later enables.
            _collected = true;

            if (source == SourceType.Template)
                copy_template();
            else
            {
                // Bounds start from a zero rect, so they always include the origin. Example: one
                // mark at (100, -50), 80 by 80, gives bounds from (0, -50) to (180, 30), a size of
                // 180 by 80.
                _contentSize = Rect.zero;
                _positionList = new Rect[positioinMarks.Length];
                for (int i = 0, n = _positionList.Length; i < n; ++i)
                {
                    var rect = positioinMarks[i].GetComponent<RectTransform>();
                    // A mark without a RectTransform contributes Rect.zero.
                    var pos = _positionList[i] = !rect ? Rect.zero : new Rect(rect.anchoredPosition, rect.rect.size);
                    if (_contentSize.xMin > pos.xMin)
                        _contentSize.xMin = pos.xMin;
                    if (_contentSize.yMin > pos.yMin)
                        _contentSize.yMin = pos.yMin;
                    if (_contentSize.xMax < pos.xMax)
                        _contentSize.xMax = pos.xMax;
                    if (_contentSize.yMax < pos.yMax)
                        _contentSize.yMax = pos.yMax;
                }
            }
        }

        void copy_template()
        {
            // On either error the position list keeps its previous contents, which are empty
            // before the first collection.
            if (!template)
            {
                GlobalLogger.Error(name + " no template");
                return;
            }

            var tpl = template.GetComponent<GridHandMarkSource_Dll>();
            if (!tpl)
            {
                GlobalLogger.Error(name + " template has not GridLayout_HandMark");
                return;
            }

            // The template's content size is taken as is, while each rectangle is shifted by
            // templateOffset.
            _contentSize = tpl.contentSize;
            var source = tpl.positionList;
            _positionList = new Rect[source.Length];
            for (int i = 0; i < source.Length; ++i)
            {
                var rect = source[i];
                rect.position += this.templateOffset;
                _positionList[i] = rect;
            }
        }




    }
}
