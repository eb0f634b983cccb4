/*
 * Wraps a blur mask and a scroll view as a world map whose long value is the mask's seed. Reading
 * gives 0 when no mask is set, and writing then does nothing. ScrollTo moves the view to the mask
 * filter at a given index.
 */
using pure.ui;
using UnityEngine;
using UnityEngine.EventSystems;

namespace game.ui
{
    
    public abstract class WorldMap_Dll : UIBehaviour,IValueField<long>
    {
        public MultiBlurMask_Dll mask;
        [SerializeField]
        private ScrollRect_Dll _scroll;
        public long seed
        {
            get
            {
                if (!mask) return 0L;
                return mask.seed;
            }
            
            set
            {
                if (mask)
                {
                    mask.seed = value;
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!_scroll)
                _scroll = GetComponent<ScrollRect_Dll>();
        }

        public virtual void SetValue(long val)
        {
            if (mask)
            {
                mask.seed = val;
            }
        }

        public void ScrollTo(int placeIndex)
        {
            // Indices outside the mask's filter array, or a missing mask or scroll, are ignored
            // without any error.
            if(mask && _scroll && placeIndex >= 0 && placeIndex < mask.filters.Length)
            {
                var filter = mask.filters[placeIndex];
                _scroll.ScrollTo(filter.GetComponent<RectTransform>());
            }
        }

        public virtual long GetValue()
        {
            if (!mask) return 0L;
            return mask.seed;
        }
    }
    
}
