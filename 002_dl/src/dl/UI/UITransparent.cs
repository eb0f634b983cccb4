/*
 * Sets the alpha of UI Graphics on this object, and optionally on its children, while keeping
 * their RGB. It applies the serialized value on Awake, also in edit mode, and applies a new value
 * on each SetValue.
 */
using pure.ui;
using UnityEngine;
using UnityEngine.UI;

namespace dl.UI
{
    [ExecuteAlways]
    public class UITransparent : MonoBehaviour, IValueField<float>
    {
        /// <summary>
        /// Alpha used by Awake and SetValue; expected in the 0 to 1 colour range.
        /// </summary>
        public  float m_alpha = 1;
        /// <summary>
        /// 是否包含子物体
        /// </summary>
        public bool includeChildren = true;

        private GrayButton m_grayButton;

        private void Awake()
        {
            Graphic[] graphics;
            // GetComponentsInChildren also returns this object's own Graphics, so includeChildren
            // widens the set rather than replacing it.
            if (includeChildren)
                graphics = this.GetComponentsInChildren<Graphic>();
            else
                graphics = this.GetComponents<Graphic>();

            foreach (var item in graphics)
            {
                item.color = new Color(item.color.r, item.color.g, item.color.b, m_alpha);
            }
        }

        /// <summary>
        /// Only Graphics present at call time are changed; ones added later keep their own alpha
        /// until the next call.
        /// </summary>
        public void SetValue(float val)
        {
            m_alpha = val;
            Graphic[] graphics;
            if (includeChildren)
                graphics = this.GetComponentsInChildren<Graphic>();
            else
                graphics = this.GetComponents<Graphic>();

            foreach (var item in graphics)
            {
                item.color = new Color(item.color.r, item.color.g, item.color.b, m_alpha);
            }
        }

        public float GetValue()
        {
            return m_alpha;
        }
    }
}
