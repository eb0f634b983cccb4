/*
 * Switches a button between normal and grayed out. SetValue passes the flag to each assigned
 * GrayComponent and sets interactable on the Selectable found in children, so a gray button also
 * stops taking input.
 */
using game.ui;
using pure.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace dl.UI
{
    public class GrayButton : UIBehaviour, IValueField<bool>
    {
        public GrayComponent[] components;

        private bool m_isNotGray = true;
        private Selectable m_selectable;

        public void SetValue(bool val)
        {
            // Looked up on every call; a Selectable must exist on this object or its children.
            m_selectable = gameObject.GetComponentInChildren<Selectable>();
            m_isNotGray = val;
            foreach (IValueField<bool> c in components)
                if (c != null)
                    c.SetValue(val);
            
            m_selectable.interactable = val;
            
        }

        public bool GetValue()
        {
            return m_isNotGray;
        }
    }
}
