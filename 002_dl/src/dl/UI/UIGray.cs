/*
 * Redraws the UIButton_Dll on this object and passes a gray flag to the first GrayButton among its
 * children, remembering the last value.
 */
using game.ui;
using pure.ui;
using UnityEngine;

namespace dl.UI
{
    public class UIGray : MonoBehaviour, IValueField<bool>
    {
        private bool m_isNotGray = true;
        private GrayButton m_grayButton;

        public void SetValue(bool val)
        {
            this.GetComponent<UIButton_Dll>().DrawNow();
            m_isNotGray = val;
            // The child GrayButton is looked up again on every call, so one added later is still
            // reached.
            m_grayButton = GetComponentInChildren<GrayButton>();
            if (m_grayButton)
            {
                m_grayButton.SetValue(val);
            }
        }

        public bool GetValue()
        {
            return m_isNotGray;
        }
    }
}
