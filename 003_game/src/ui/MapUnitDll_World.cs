/*
 * On enable, rechecks every territory and packs the visible ones into a bitmask used as the blur
 * mask's seed, with bit i set for territory i. For example, territories 0 and 2 visible give 5.
 */
using pure.ui;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.EventSystems;

namespace game.ui
{
    public abstract class MapUnitDll_World : UIBehaviour
    {
        public MultiBlurMask_Dll mask;
        public MapUnitDll_Territory[] territories;

        protected override void OnEnable()
        {
            long mark = 0L;
            for (int i = 0; i < territories.Length; i++)
            {
                if (!territories[i].Check()) continue;
                mark = ((1L << i) | mark);
            }

            if (mask)
                mask.seed = mark;
        }
    }
}
