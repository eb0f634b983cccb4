/*
 * Exposes a panel's name and transform through IUIElement and keeps an inspector-editable
 * component list that starts empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace pure.ui
{
    public abstract class PPanel_Dll : UIBehaviour, IUIElement {
        public Component[] multiLangList = new Component[] { };

        string IUIElement.name {
            get { return name; }
        }

        Transform IUIElement.transform {
            get { return transform; }
        }
    }
}
