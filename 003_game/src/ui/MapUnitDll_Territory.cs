/*
 * Groups map units. Check sets each unit's active state from its isVisible, shows the territory
 * itself only when at least one unit is visible, and returns that result.
 */
using pure.ui;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.EventSystems;

namespace game.ui
{
    public abstract class MapUnitDll_Territory : UIBehaviour
    {
        public MapUnitBase[] units;


        internal bool Check()
        {
            var vis = false;
            // The loop never exits early, so every unit gets its active state set even after a
            // visible one is found.
            for (int i = 0, c = units.Length; i < c; i++)
            {
                bool v = units[i].isVisible;
                if (v) vis = true;
                GameObjectUtils.SetActive(units[i].gameObject, v);
            }

            GameObjectUtils.SetActive(gameObject, vis);
            return vis;
        }
    }
}
