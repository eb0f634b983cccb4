/*
 * Builds, lazily and only once, a rect for each mark transform plus their bounding rect. Both
 * properties trigger the same one-time collection. After that the cached values are returned even
 * if the marks move, since nothing resets _positionList.
 */
using pure.refactor;
using pure.utils.memory;
using UnityEngine;
using Object = UnityEngine.Object;

namespace game.ui
{
    public abstract class GridHandMarkSource_Dll : MonoBehaviour
    {
        public RectTransform[] positioinMarks;
        [System.NonSerialized] private Rect _contentSize;
        [System.NonSerialized] private Rect[] _positionList;

        public Rect[] positionList
        {
            get
            {
                collect_info();
                return _positionList;
            }
        }

        public Rect contentSize
        {
            get
            {
                collect_info();
                return _contentSize;
            }
        }

        private void collect_info()
        {
            if (_positionList != null)
            {
                return;
            }

            _contentSize = Rect.zero;
            _positionList = new Rect[positioinMarks.Length];
            // Each rect has zero size and sits at its mark's anchored position, and a missing mark
            // yields Rect.zero. The bounds start from Rect.zero, so they always include the
            // origin. For example, marks at (10,5) and (-4,20) give bounds from (-4,0) to (10,20).
            for (int i = 0, c = _positionList.Length; i < c; i++)
            {
                RectTransform rect = positioinMarks[i];
                Rect box = (_positionList[i] = rect
                    ? new Rect() { position = rect.anchoredPosition }
                    : Rect.zero);

                if (_contentSize.xMin > box.xMin)
                    _contentSize.xMin = box.xMin;
                if (_contentSize.yMin > box.yMin)
                    _contentSize.yMin = box.yMin;
                if (_contentSize.xMax < box.xMax)
                    _contentSize.xMax = box.xMax;
                if (_contentSize.yMax < box.yMax)
                    _contentSize.yMax = box.yMax;
            }
        }
    }
}
