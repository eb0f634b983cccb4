/*
 * On a focus change, true activates on and deactivates off, and false does the reverse; unset
 * objects are skipped.
 */
using pure.utils.memory;

using UnityEngine;
using UnityEngine.EventSystems;

namespace game.ui
{
    public abstract class ItemFocusSwitcher_Dll : UIBehaviour, IFocusEffect
    {
        public GameObject on, off;

        void IFocusEffect.OnSelect(bool val)
        {
            if (on) GameObjectUtils.SetActive(on, val);
            if (off) GameObjectUtils.SetActive(off, !val);
        }
    }
}
