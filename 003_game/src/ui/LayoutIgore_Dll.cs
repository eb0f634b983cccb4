/*
 * Makes layout groups skip its GameObject, because ignoreLayout always returns true.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace game.ui
{
    public abstract class LayoutIgore_Dll : UIBehaviour, ILayoutIgnorer
    {
        public bool ignoreLayout
        {
            get { return true; }
        }
    }
}
